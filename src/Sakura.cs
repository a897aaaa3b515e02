/*
 * Draws cherry petals falling across the screen in IMGUI and fades the whole layer in and out.
 * Draw must be called on every GUI event. Only Repaint events advance the fade, spawn and move the
 * petals and draw them. Init builds the petal texture once, in code. NewPetal rolls a petal's
 * position, speed, spin, size, sway and opacity, scaled to the screen. When the fade reaches zero
 * the list is emptied, so the next fade-in spawns a fresh set.
 */
using System.Collections.Generic;
using UnityEngine;
namespace HeianMod;
 
// Pétales de cerisier qui tombent à l'écran, avec fondu d'entrée/sortie.
internal class Sakura
{
    /// <summary>
    /// p is in GUI pixels with y growing downward, v is in pixels per second, rot and spin are in
    /// degrees, phase is in radians, and only col's alpha is read when drawing.
    /// </summary>
    private struct Petal { public Vector2 p, v; public float rot, spin, size, sway, phase; public Color col; }
    private readonly List<Petal> petals = new List<Petal>();
    private Texture2D tex;
    private float alpha;
 
    private void Init()
    {
        if (tex != null) return;
        // Pétale : ellipse rose pâle avec une petite encoche au bout.
        tex = new Texture2D(48, 48, TextureFormat.RGBA32, false);
        tex.wrapMode = TextureWrapMode.Clamp;
        for (int y = 0; y < 48; y++)
            for (int x = 0; x < 48; x++)
            {
                // Maps each pixel centre into -1..1; x = 0 gives about -0.98 and x = 47 about
                // 0.98.
                float u = ((x + 0.5f) / 48f) * 2f - 1f;
                float v = ((y + 0.5f) / 48f) * 2f - 1f; // y>0 = haut
                // Body is below 1 inside the ellipse, whose semi-axes are about 0.65 across and
                // 0.97 along the length.
                float body = (u * u / 0.42f) + (v * v / 0.95f); // ellipse allongée
                // A wedge cut into the tip: its half-width is 0.18 at v = 0.62 and shrinks to 0 at
                // v = 0.98.
                float notch = Mathf.Abs(u) < 0.18f - (v - 0.62f) * 0.5f && v > 0.62f ? 1f : 0f;
                // Alpha rises from 0 at the rim to 1 once body is at most 5/6, which gives a soft
                // edge.
                float a = Mathf.Clamp01((1f - body) * 6f) * (1f - notch);
                float shade = 0.92f + 0.08f * (1f - v); // plus soutenu vers le fond
                Color c = Color.Lerp(new Color(1f, 0.93f, 0.95f), new Color(0.97f, 0.66f, 0.76f), Mathf.Clamp01((v + 1f) * 0.5f));
                tex.SetPixel(x, y, new Color(c.r * shade, c.g * shade, c.b * shade, a));
            }
        // Uploads all the SetPixel writes at once; without this the texture would stay blank.
        tex.Apply();
        Object.DontDestroyOnLoad(tex);
    }
 
    private Petal NewPetal(bool anywhere)
    {
        return new Petal
        {
            p = new Vector2(Random.Range(-0.1f, 1.1f) * Screen.width, anywhere ? Random.Range(0f, Screen.height) : Random.Range(-60f, -10f)),
            v = new Vector2(Random.Range(10f, 45f), Random.Range(30f, 70f)) * (Screen.height / 1080f),
            rot = Random.Range(0f, 360f), spin = Random.Range(-90f, 90f),
            size = Random.Range(10f, 22f) * (Screen.height / 1080f),
            sway = Random.Range(10f, 30f), phase = Random.Range(0f, 6.28f),
            col = new Color(1f, 1f, 1f, Random.Range(0.65f, 0.95f))
        };
    }
 
    internal void Draw(bool active)
    {
        // Comme les pétales, le fondu n'avance qu'une fois par image (au Repaint).
        if (Event.current.type == EventType.Repaint)
            alpha = Mathf.MoveTowards(alpha, active ? 1f : 0f, Time.unscaledDeltaTime * 1.5f); // fondu entrée/sortie
        if (alpha <= 0f) { petals.Clear(); return; }
        Init();
        // Init runs before this check, so the texture exists even on events that return here
        // without moving anything.
        if (Event.current.type != EventType.Repaint) return;
        // A width of 1920 gives 46 petals and 1280 gives 34; a resize only adds petals and never
        // removes them.
        int target = Mathf.RoundToInt(36f * (Screen.width / 1920f) + 10f);
        while (petals.Count < target) petals.Add(NewPetal(petals.Count < target / 2));
        // Capped at 0.05 s so a frame hitch can't make the petals jump.
        float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
        var saveMatrix = GUI.matrix;
        var saveColor = GUI.color;
        for (int i = 0; i < petals.Count; i++)
        {
            var pt = petals[i];
            pt.phase += dt * 1.3f;
            // Sway adds a sine drift to the sideways speed: with a sway of 20 that is ±20 px/s on
            // top of v.x.
            pt.p += new Vector2(pt.v.x + Mathf.Sin(pt.phase) * pt.sway, pt.v.y) * dt;
            pt.rot += pt.spin * dt;
            // recyclage dès qu'il sort de l'écran (en bas ou à droite)
            if (pt.p.y > Screen.height + 40 || pt.p.x > Screen.width + 60) pt = NewPetal(false);
            petals[i] = pt;
            // The matrix is reset before each rotation, otherwise each petal's rotation would
            // stack on the previous one.
            GUI.matrix = saveMatrix;
            GUIUtility.RotateAroundPivot(pt.rot, pt.p);
            // profondeur factice : le pétale "tourne" sur lui-même (largeur qui varie)
            float wob = 0.55f + 0.45f * Mathf.Abs(Mathf.Sin(pt.phase * 1.7f));
            var r = new Rect(pt.p.x - pt.size * wob / 2f, pt.p.y - pt.size / 2f, pt.size * wob, pt.size);
            GUI.color = new Color(1f, 1f, 1f, pt.col.a * alpha);
            GUI.DrawTexture(r, tex);
        }
        // Restores the GUI state so drawing that comes after is not rotated or faded.
        GUI.matrix = saveMatrix;
        GUI.color = saveColor;
    }
}
