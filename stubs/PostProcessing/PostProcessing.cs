// Stand-in for Unity's Post-Processing Stack v1 (UnityEngine.PostProcessing): the behaviour on a
// camera holds a profile asset; the profile keeps the motion blur switch the game sets.
using System;

namespace UnityEngine.PostProcessing
{
	public class PostProcessingBehaviour : MonoBehaviour
	{
		public PostProcessingProfile profile;
	}

	public class PostProcessingProfile : ScriptableObject
	{
		// A [Serializable] class in a field, so Instantiate(profile) gives the copy its own model.
		public MotionBlurModel motionBlur = new MotionBlurModel();
	}

	[Serializable]
	public class MotionBlurModel
	{
		[SerializeField] bool m_Enabled;
		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
	}
}
