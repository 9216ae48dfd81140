// Stand-in for NGUI's TypewriterEffect: the label's text shows at once; only the state is kept.
using UnityEngine;

public class TypewriterEffect : MonoBehaviour
{
    public bool isActive { get; private set; }

    public void ResetToBeginning()
    {
        isActive = true;
    }

    public void Finish()
    {
        isActive = false;
    }
}
