/*
 * Forwards Unity's rendering callbacks (pre-cull, pre-render, post-render, render-object) to
 * public C# events that other code can subscribe to.
 */
using UnityEngine;
using System;

namespace Torvalia
{
	/// <summary>
	/// Makes these callbacks also fire in the editor outside play mode.
	/// </summary>
	[ExecuteInEditMode]
	public class CameraEventReceiver : MonoBehaviour
	{
		public event Action On_PreCull;
		public event Action On_PreRender;
		public event Action On_PostRender;
		public event Action On_RenderObject;

		void OnPreCull()
		{
			// The null check skips the call when nothing is subscribed, since invoking an empty
			// event would throw.
			if(On_PreCull != null)
				On_PreCull();
		}

		void OnPreRender()
		{
			if(On_PreRender != null)
				On_PreRender();
		}

		void OnPostRender()
		{
			if(On_PostRender != null)
				On_PostRender();
		}

		void OnRenderObject()
		{
			if(On_RenderObject != null)
				On_RenderObject();
		}
	}
}
