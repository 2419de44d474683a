// Stand-in for UnityEngine.UI, UnityEngine.Events, TMPro and Unity.Cinemachine: the members the game calls, printing what a screen would show.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color { get; set; } = Color.white;

        private Sprite current;
        public Sprite sprite
        {
            get => current;
            set
            {
                if (current != value) Console.WriteLine($"[screen] {name} sprite {value?.name}");
                current = value;
            }
        }
    }

    public class Button : Behaviour
    {
        public Events.UnityEvent onClick { get; } = new Events.UnityEvent();
        public Image image => GetComponent<Image>();
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        private float shownAlpha = 1f;
        /// <summary>Printed at each quarter it passes, so a fade shows without a line a frame.</summary>
        public float alpha
        {
            get => shownAlpha;
            set
            {
                if ((int)(value * 4) != (int)(shownAlpha * 4)) Console.WriteLine($"[screen] {name} alpha {value:0.00}");
                shownAlpha = value;
            }
        }

        private string current;
        public string text
        {
            get => current;
            set
            {
                if (current != value) Console.WriteLine($"[screen] {name}: {value}");
                current = value;
            }
        }
    }
}

namespace Unity.Cinemachine
{
    /// <summary>
    /// Empty here, unlike Cinemachine's camera, which carries lens, target and priority settings
    /// and drives the Unity camera.
    /// </summary>
    public class CinemachineCamera : Behaviour { }

    public class CinemachineBasicMultiChannelPerlin : Behaviour
    {
        public float FrequencyGain { get; set; }

        private float amplitude;
        public float AmplitudeGain
        {
            get => amplitude;
            set
            {
                // Cinemachine scales camera noise by this gain; this stub only stores it and
                // prints each change.
                if (amplitude != value) Console.WriteLine(value == 0 ? "[screen] camera still" : $"[screen] camera shakes, amplitude {value}");
                amplitude = value;
            }
        }
    }
}
