using UnityEngine;

namespace XBehaviour
{
	/// <summary>
	/// Keeps a UI object over a 3D object, shifted by a world offset.
	/// </summary>
	public class Gui3dPosBehaviour : MonoBehaviour
	{
		private GameObject _Target;
		private Vector3 _Offset;

		public void Attach(GameObject target, Vector3 offset)
		{
			_Target = target;
			_Offset = offset;
			LateUpdate();
		}

		void LateUpdate()
		{
			if (_Target != null)
			{
				PlaceOver(transform, _Target.transform.position + _Offset);
			}
		}

		/// <summary>
		/// Main camera's screen point, then the UI camera's world point; a plain copy without cameras.
		/// </summary>
		public static void PlaceOver(Transform ui, Vector3 worldPos)
		{
			Camera cam = Camera.main;
			Camera uiCam = UICamera.list.Count > 0 ? UICamera.list[0].GetComponent<Camera>() : null;
			if (cam == null || uiCam == null)
			{
				ui.position = worldPos;
				return;
			}
			Vector3 pos = uiCam.ScreenToWorldPoint(cam.WorldToScreenPoint(worldPos));
			pos.z = ui.position.z;
			ui.position = pos;
		}
	}
}
