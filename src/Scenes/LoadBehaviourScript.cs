/*
 * Empty MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;

namespace Scenes
{
    public class LoadBehaviourScript : MonoBehaviour
    {
        private void Start()
        {
        }

        private void Update()
        {
        }
    }
}
