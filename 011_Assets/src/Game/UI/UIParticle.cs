using System.Collections.Generic;
using UnityEngine;

// The emission of a particle system drawn inside the UI: while playing, `rate` particles a second that live `lifetime`
// seconds, never more than maxParticles at once; Stop ends it and clears them. State only: the live particles (their
// birth times) are what would be drawn.
[System.Serializable]
public class UIParticleEmitter
{
    public float rate = 10f;
    public float lifetime = 1f;
    public int maxParticles = 50;
    [System.NonSerialized] public readonly List<float> births = new List<float>();
    [System.NonSerialized] public bool playing;
    [System.NonSerialized] private float m_Due;

    public void Stop()
    {
        playing = false;
        births.Clear();
        m_Due = 0f;
    }

    // true when the particles changed
    public bool Update()
    {
        int before = births.Count;
        float now = Time.time;
        births.RemoveAll(b => now - b >= lifetime);
        if (playing)
            for (m_Due += rate * Time.deltaTime; m_Due >= 1f; m_Due -= 1f) births.Add(now);
        if (births.Count > maxParticles) births.RemoveRange(0, births.Count - maxParticles);
        return births.Count != before || playing;
    }
}

// Particles drawn as the widget's own quads.
public class UIParticle : UIWidget
{
    public UIParticleEmitter emitter = new UIParticleEmitter();

    public int MaxParticleSize
    {
        get { return emitter.maxParticles; }
        set { emitter.maxParticles = value; }
    }

    public void Play() { emitter.playing = true; }
    public void Stop() { emitter.Stop(); mChanged = true; }

    protected override void Update()
    {
        base.Update();
        if (emitter.Update()) mChanged = true;
    }
}

// Particles drawn with the widget's texture.
public class UITextureParticle : UITexture
{
    public UIParticleEmitter emitter = new UIParticleEmitter();

    public int MaxParticleSize
    {
        get { return emitter.maxParticles; }
        set { emitter.maxParticles = value; }
    }

    public void Play() { emitter.playing = true; }
    public void Stop() { emitter.Stop(); mChanged = true; }

    protected override void Update()
    {
        base.Update();
        if (emitter.Update()) mChanged = true;
    }
}
