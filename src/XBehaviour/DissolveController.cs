/*
 * Copies SliceAmount and BurnSize to this renderer's material every frame, in edit mode as well,
 * using cached shader property IDs. It destroys that material when the component is removed.
 */
using UnityEngine;

namespace XBehaviour 
{
	[ExecuteInEditMode]
	class DissolveController : MonoBehaviour
	{
		public float SliceAmount;	// The slice amount.
		public float BurnSize;	    // The burn size.


		private int _SliceAmount;	//_SliceAmountのプロパティID
		private int _BurnSize;		//_BurnSizeのプロパティID
		private Material _Material;		// The material.

		void Start()
		{
			_Material = GetComponent<Renderer>().material;
			_SliceAmount = Shader.PropertyToID("_SliceAmount");
			_BurnSize = Shader.PropertyToID("_BurnSize");
		}

		void Update()
		{
			_Material.SetFloat(_SliceAmount, SliceAmount);
			_Material.SetFloat(_BurnSize, BurnSize);
		}

		void OnDestroy()
		{
			// Renderer.material gave this object its own copy of the material, so the copy is
			// destroyed here.
			Destroy(_Material);
			_Material = null;
		}
	}
}
