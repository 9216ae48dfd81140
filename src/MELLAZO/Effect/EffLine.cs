/*
 * Draws a jittery trail behind the moving object with a LineRenderer. Each fixed step fills the
 * gap since the last recorded position with randomly offset points. At random intervals it redraws
 * every point with fresh shake and flips the texture. Every RemoveTime it trims the oldest points.
 * _PosList holds the unshaken points, and _Index is the renderer's vertex count; the two grow and
 * shrink together.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MELLAZO.Effect
{
	public class EffLine : MonoBehaviour
	{

		public float MinDist = 1.0f;					// The minimum distance.
		public Vector2 VibrationTime = new Vector2(0.2f, 0.5f);		// The vibration time.
		public float RemoveTime = 0.1f;					// The remove time.
		public int RemoveCount = 5;						// The remove count.

	
		private LineRenderer _LineR;					// The line renderer.
		private Vector3 _CurrentPos;						// The current position.
		public float Gap;								// The gap.
		public float Vibration;							// The vibration.
		private int _Index;								// The index.
		private float _VibrationTimer;					// The vibration timer.
		private float _VibrationTimeMax;					// The vibration time max.
		private float _RemoveTimer;						// The remove timer.
		private List<Vector3> _PosList;					// The position list.
	
		// Use this for initialization
		void Start()
		{
			_PosList = new List<Vector3>();
			_LineR = gameObject.GetComponent<LineRenderer>();
			_CurrentPos = transform.position;
			_LineR.SetVertexCount(1);
			_LineR.SetPosition(0, _CurrentPos);
			// The starting point is the first vertex, so _Index begins at 1, matching _PosList.
			_PosList.Add(_CurrentPos);
			_Index += 1;
		}

		void FixedUpdate()
		{
			float dist = Vector3.Distance(transform.position, _CurrentPos);
			if (dist > MinDist) {
				// Example: with MinDist 1 and dist 3.5, div is 3.5, so i runs from 0 to 3 and adds
				// four points at 0, 0.29, 0.57 and 0.86 of the way, each moved up to Gap on every
				// axis.
				float div = dist / MinDist;
			
				for (int i = 0; i < div; i++) {
				
					_Index += 1;
					_LineR.SetVertexCount(_Index);
				
					Vector3 pos = Vector3.Lerp(_CurrentPos, transform.position, i / div);
					pos += new Vector3(Random.Range(-Gap, Gap), Random.Range(-Gap, Gap), Random.Range(-Gap, Gap));
					_LineR.SetPosition(_Index - 1, pos);
					_PosList.Add(pos);
				}
				_CurrentPos = transform.position;
			}

			_VibrationTimer += Time.deltaTime;
			// _VibrationTimeMax starts at 0, so the first step shakes at once. Each shake offsets
			// copies of the stored points, so the shake never builds up.
			if (_VibrationTimer > _VibrationTimeMax) {
				_VibrationTimer = 0;
				_VibrationTimeMax = Random.Range(VibrationTime.x, VibrationTime.y);

				for (int i = 0; i < _PosList.Count; i++) {
					Vector3 pos = _PosList[i];
					pos += new Vector3(Random.Range(-Vibration, Vibration), Random.Range(-Vibration, Vibration), Random.Range(-Vibration, Vibration));

					_LineR.SetPosition(i, pos);
				}
				GetComponent<Renderer>().material.mainTextureScale = new Vector2(Random.Range(0, 2) == 0 ? -1 : 1, Random.Range(0, 2) == 0 ? -1 : 1);
			}

			if (_PosList.Count > 0) {
				_RemoveTimer += Time.deltaTime;
				if (_RemoveTimer > RemoveTime) {
					_RemoveTimer = 0;
					// Removes up to RemoveCount of the oldest points and shifts the remaining
					// positions down to index 0.
					for (int i = 0; i < RemoveCount; i++) {

						_Index -= 1;
						_LineR.SetVertexCount(_Index);
					
						_PosList.RemoveAt(0);

						for (int j = 0; j < _PosList.Count; j++) {
							_LineR.SetPosition(j, _PosList[j]);
						}
						if (_PosList.Count == 0)
							break;
					}
				}
			}
		}

		void OnDestroy()
		{
			_LineR = null;
			_PosList.Clear();
			_PosList = null;
		}
	
	}
}
