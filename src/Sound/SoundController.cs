/*
 * Plays background music through one looping AudioSource that is created on first use and kept
 * across scene loads, and plays one-shot effects at a world position. Clips are loaded from
 * Resources by key on every call.
 */
using UnityEngine;

namespace Sound
{
    /// <summary>
    /// Sound by key: clips are Resources "sound/key"; a missing clip plays nothing.
    /// </summary>
    public static class SoundController
    {
        /// <summary>
        /// Key of the background music playing now, null when none.
        /// </summary>
        public static string BGMKey { get; private set; }

        private static AudioSource _BGMSource;

        public static void BGMPlay(string key, float fade = 0)
        {
            // The key is recorded even when no clip loads. In that case BGMKey names music that is
            // not playing and the earlier music keeps playing.
            BGMKey = key;
            AudioClip clip = Resources.Load<AudioClip>("sound/" + key);
            if (clip == null)
            {
                return;
            }
            if (_BGMSource == null)
            {
                var obj = new GameObject("bgm");
                // Keeps the source alive across scene loads, so the music continues into the next
                // scene.
                Object.DontDestroyOnLoad(obj);
                _BGMSource = obj.AddComponent<AudioSource>();
                _BGMSource.loop = true;
            }
            _BGMSource.clip = clip;
            _BGMSource.Play();
        }

        public static void BGMStop(string key, float delay = 0, float fade = 0)
        {
            // Ignored unless key is the one now playing, so a call for other music leaves the
            // current music alone.
            if (BGMKey != key)
            {
                return;
            }
            BGMKey = null;
            if (_BGMSource != null)
            {
                _BGMSource.Stop();
            }
        }

        public static void EffPlay(string key, float x = 0, float y = 0, float z = 0, float volume = 1)
        {
            AudioClip clip = Resources.Load<AudioClip>("sound/" + key);
            if (clip != null)
            {
                // PlayClipAtPoint creates a temporary object at that position, and it is removed
                // when the clip ends.
                AudioSource.PlayClipAtPoint(clip, new Vector3(x, y, z), volume);
            }
        }

        public static void ClickSound()
        {
            EffPlay("click");
        }
    }
}
