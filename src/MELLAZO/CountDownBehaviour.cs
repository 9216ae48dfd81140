/*
 * Shows a whole-number countdown on the attached UILabel, lowering it by one for each full second
 * of frame time while the component is enabled. The Count setter also refreshes the label once
 * Awake has cached it.
 */
using UnityEngine;

namespace MELLAZO
{
	[RequireComponent (typeof (UILabel))]
	public class CountDownBehaviour : MonoBehaviour
	{
		public float Count
		{
			set
			{
				_Count = float.IsNaN(value) ? 30 : (int)value;
				// Before Awake, Awake shows it.
				if (_Label != null)
				{
					_Label.text = _Count.ToString();
				}
			}
		}

		// Data
		private int _Count;
		private UILabel _Label;
		private float _Timer;

		void Awake()
		{
			_Label = GetComponent<UILabel>();
			_Label.text = _Count.ToString();
		}

		void OnEnable()
		{
			_Timer = 0;
			_Label.text = _Count.ToString();
		}

		// Update is called once per frame
		void Update () {

			_Timer += Time.deltaTime;
			if (_Timer >= 1f)
			{
				// Subtracting instead of zeroing keeps the overshoot, so 1.02 becomes 0.02.
				_Timer -= 1;
				_Count -= 1;
				_Label.text = _Count.ToString();
			}
		}
	}
}
