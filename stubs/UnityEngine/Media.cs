// Stand-ins for Unity's audio and rendering: there is no sound device, renderer or screen here, so
// these keep their state for the example to show, and each sound played prints a line.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // A blank placeholder for a clip: a name and a length in seconds.
    public class AudioClip : Object
    {
        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; }
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1, pitch = 1;
        public bool loop;
        public AudioClip clip;

        public void Play() => Print(clip, loop);

        public void PlayOneShot(AudioClip oneShot) => Print(oneShot, false);

        private void Print(AudioClip played, bool loops) =>
            Console.WriteLine(FormattableString.Invariant($"sound: {played?.name} volume {volume} pitch {pitch} loop {loops}"));
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(string name) => this.name = name;

        public void SetFloat(string name, float value) => floats[name] = value;

        public float GetFloat(string name) => floats.TryGetValue(name, out var value) ? value : 0;
    }

    public class SpriteRenderer : Component
    {
        public bool flipY;
    }

    public class LineRenderer : Component
    {
        private Vector3[] positions = new Vector3[0];

        public Vector2 textureScale;

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPositions(Vector3[] points) => Array.Copy(points, positions, Math.Min(points.Length, positions.Length));

        public Vector3 GetPosition(int index) => positions[index];
    }
}
