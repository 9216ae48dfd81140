// Stand-in for NGUI's TypewriterEffect: the label's text shows at once.
using UnityEngine;

public class TypewriterEffect : MonoBehaviour
{
    public void ResetToBeginning()
    {
    }

    public void Finish()
    {
    }
}
