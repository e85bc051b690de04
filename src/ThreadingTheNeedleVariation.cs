using Calnetra;
using UnityEngine;

public class ThreadingTheNeedleVariation : MonoBehaviour
{
	[SerializeField]
	private GameObject[] objects;

	private void Awake()
	{
		// Draws an index in [0, objects.Length). Index 1 puts objects 0 and 1 at world x -1.5 and
		// 1.5, index 2 puts object 2 at -1.5 and object 0 at 1.5, and index 0 moves nothing.
		int activeObjectIndex = Random.Range(0, objects.Length);
		if (activeObjectIndex == 1)
		{
			objects[0].transform.position = new Vector3(-1.5f, 0, 0);
			objects[1].transform.position = new Vector3(1.5f, 0, 0);
		}
		if (activeObjectIndex == 2)
		{
			objects[0].transform.position = new Vector3(1.5f, 0, 0);
			objects[2].transform.position = new Vector3(-1.5f, 0, 0);
		}
	}
}
