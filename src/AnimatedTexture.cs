/*
 * Flipbook-animates the shared material: it scales the main texture to one cell of a
 * columns-by-rows sheet and steps the offset one cell at a time, wrapping after the last cell.
 */
using System.Collections;
using UnityEngine;

class AnimatedTexture : MonoBehaviour
{

	int index = 0;
	public int columns = 3;
	public int rows = 4;
	public float framesPerSecond = 10f;

	void Start()
	{

		StartCoroutine (updateTiling ());

		// Set Tiling
		Vector2 size = new Vector2 (1f / columns, 1f / rows);
		GetComponent<Renderer>().sharedMaterial.SetTextureScale("_MainTex", size);
	}

	IEnumerator updateTiling()
	{
		while (true){
			index ++;
			if (index >= rows * columns)
				index = 0;

			// Example: index 5 with 3 columns and 4 rows gives (5/3 - 1, 1/4) = (0.667, 0.25).
			Vector2 offset = new Vector2 ((float)index / columns - (index / columns), (float)(index / columns) / rows);

			GetComponent<Renderer> ().sharedMaterial.SetTextureOffset ("_MainTex", offset);

			yield return new WaitForSeconds (1f / framesPerSecond);
		}
	}
}
