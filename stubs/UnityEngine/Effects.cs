// Stand-in for Unity's ParticleSystem and Animator: state only, nothing drawn or animated.
using System.Collections.Generic;

namespace UnityEngine;

public class ParticleSystem : Component
{
    bool m_EmissionEnabled = true;
    Burst[] m_Bursts = new Burst[0];

    public bool isPlaying { get; private set; }
    public int particleCount { get; private set; }
    public EmissionModule emission => new EmissionModule(this);
    public void Play() => isPlaying = true;
    public void Emit(int count) => particleCount += count;

    // A view, as in Unity: writes go through to the particle system.
    public struct EmissionModule
    {
        readonly ParticleSystem m_System;
        internal EmissionModule(ParticleSystem system) { m_System = system; }
        public bool enabled { get => m_System.m_EmissionEnabled; set => m_System.m_EmissionEnabled = value; }
        public void SetBursts(Burst[] bursts) => m_System.m_Bursts = (Burst[])bursts.Clone();
    }

    public struct Burst
    {
        public float time, count, repeatInterval;
        public int cycleCount;
        public Burst(float time, float count, int cycleCount, float repeatInterval) { this.time = time; this.count = count; this.cycleCount = cycleCount; this.repeatInterval = repeatInterval; }
    }
}

public class Animator : Behaviour
{
    Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();

    public float speed { get; set; } = 1f;
    public string CurrentState { get; private set; }
    public void Play(string stateName) => CurrentState = stateName;
    public void Play(string stateName, int layer, float normalizedTime) => CurrentState = stateName;
    public void SetBool(string name, bool value) => m_Bools[name] = value;
    // A copy starts afresh, as Unity's runtime animator state is not copied.
    protected internal override void OnCloned() { m_Bools = new Dictionary<string, bool>(); CurrentState = null; }
}
