using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace HeianMod
{
    /// <summary>
    /// Meshes heian d'un jeu de meshes du jeu, lus une fois dans meshes/&lt;dossier&gt;/&lt;nom&gt;.obj.
    /// </summary>
    internal class MeshSet
    {
        private readonly string folder;
        private readonly HashSet<string> names;
        /// <summary>
        /// A missing or unreadable file is kept as null, so it is tried only once.
        /// </summary>
        private readonly Dictionary<string, Mesh> heian = new Dictionary<string, Mesh>();
        private readonly Dictionary<MeshFilter, Mesh> originals = new Dictionary<MeshFilter, Mesh>();

        internal MeshSet(string folder, params string[] names)
        {
            this.folder = folder;
            this.names = new HashSet<string>(names);
        }

        /// <summary>
        /// True only when the filter was changed: for Heian a filter of the set takes its Heian mesh,
        /// for another civ a swapped filter gets its original back.
        /// </summary>
        internal bool Swap(MeshFilter mf, Civ civ)
        {
            Mesh orig;
            if (civ != Civ.Heian)
            {
                if (!originals.TryGetValue(mf, out orig)) return false;
                originals.Remove(mf);
                mf.sharedMesh = orig;
                return true;
            }
            orig = mf.sharedMesh;
            if (orig == null || !names.Contains(orig.name)) return false;
            Mesh h = Get(orig.name);
            if (h == null) return false;
            originals[mf] = orig;
            mf.sharedMesh = h;
            return true;
        }

        private Mesh Get(string name)
        {
            Mesh m;
            if (heian.TryGetValue(name, out m)) return m;
            string path = Path.Combine(HeianPlugin.ModDir, Path.Combine("meshes", Path.Combine(folder, name + ".obj")));
            try
            {
                if (File.Exists(path)) m = Load(path, name + "_Heian");
                else HeianPlugin.Log.LogWarning("Mesh manquant : " + path);
            }
            catch (Exception e) { HeianPlugin.Log.LogWarning("Mesh illisible : " + path + " (" + e.Message + ")"); }
            heian[name] = m;
            return m;
        }

        /// <summary>
        /// Wavefront OBJ: v, vt and f lines (v, v/vt or v/vt/vn corners); each face is a fan of
        /// triangles, so quads give two.
        /// </summary>
        private static Mesh Load(string path, string name)
        {
            var v = new List<Vector3>();
            var vt = new List<Vector2>();
            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();
            foreach (var line in File.ReadAllLines(path))
            {
                var f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0) continue;
                if (f[0] == "v") v.Add(new Vector3(F(f[1]), F(f[2]), F(f[3])));
                else if (f[0] == "vt") vt.Add(new Vector2(F(f[1]), F(f[2])));
                else if (f[0] == "f")
                {
                    int first = verts.Count;
                    for (int i = 1; i < f.Length; i++)
                    {
                        var c = f[i].Split('/');
                        verts.Add(v[int.Parse(c[0]) - 1]);
                        uvs.Add(c.Length > 1 && c[1].Length > 0 ? vt[int.Parse(c[1]) - 1] : Vector2.zero);
                    }
                    for (int i = first + 2; i < verts.Count; i++) { tris.Add(first); tris.Add(i - 1); tris.Add(i); }
                }
            }
            return new Mesh { name = name, vertices = verts.ToArray(), uv = uvs.ToArray(), triangles = tris.ToArray() };
        }

        private static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
    }
}
