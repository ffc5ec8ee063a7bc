/*
 * Builds one dynamic Unity mesh of flat quads from polylines. Each segment between consecutive
 * points becomes four vertices and two triangles, with UVs that tile the texture by world size and
 * one color per line. AddLine only fills the vertex, UV, color and index buffers, and nothing
 * reaches the mesh until Flush copies them in. Init must run first (Awake does it), because it
 * creates the mesh and fixes the texture scale and half width. Clear empties the buffers, so the
 * next Flush replaces the mesh instead of extending it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Map.Towers
{
    /// <summary>
    /// Вывод треугольников из линий с дополнительными параметрами.
    /// </summary>
    [RequireComponent(typeof(MeshFilter))]
    public class LinesRenderer : MonoBehaviour
    {
        private MeshFilter _meshFilter;
        protected Mesh _mesh;
        private MeshRenderer _meshRender;

        /// <summary>
        /// World units covered by one texture repeat: the texture size divided by PixelPerMetr, so
        /// a 256x64 texture at 32 gives (8, 2).
        /// </summary>
        protected Vector2 _pixelMetrSize;
        /// <summary>
        /// Half of LineWidth, taken once in Init, so later changes to LineWidth or PixelPerMetr
        /// take effect only after Init runs again.
        /// </summary>
        protected float _halfSize;

        /// <summary>
        /// Scratch vectors reused by MakeQuad, so no new vectors are created for each segment.
        /// </summary>
        private Vector3 _n;
        private Vector3 _l;

        public float PixelPerMetr = 1;
        public float LineWidth = 1;

        private List<BetterList<Vector3>> _linesList = new List<BetterList<Vector3>>();
	
        protected readonly BetterList<Vector3> _verts = new BetterList<Vector3>();
        protected readonly BetterList<Vector2> _uvs = new BetterList<Vector2>();
        protected readonly BetterList<Color> _cols = new BetterList<Color>();
        protected readonly BetterList<int> _indices = new BetterList<int>();
        /// <summary>
        /// Точки создаваемого прямоугольника. Создается единожды ради экономии памяти.
        /// </summary>
        private readonly Vector3[] _q = new Vector3[4];

        protected virtual void Awake()
        {
            Init();
        }

        protected void Init()
        {
            _meshFilter = GetComponent<MeshFilter>();
            _meshRender = GetComponent<MeshRenderer>();
            _mesh = new Mesh();
            _mesh.MarkDynamic();
            _meshFilter.mesh = _mesh;

            if (_meshRender.material.mainTexture)
            {
                _pixelMetrSize = new Vector2(_meshRender.material.mainTexture.width / PixelPerMetr,
                    _meshRender.material.mainTexture.height / PixelPerMetr);
            }
            else
            {
                _pixelMetrSize = Vector2.one;
            }
            _halfSize = LineWidth * 0.5f;
        }

        /// <summary>
        /// Очищаем буфер таким образом, чтобы в последующем Flush все обновить, а не добавить.
        /// </summary>
        public void Clear()
        {
            _linesList.Clear();
            _verts.Clear();
            _uvs.Clear();
            _cols.Clear();
            _indices.Clear();
        }

        public void ClearAll()
        {
            _mesh.Clear();
            Clear();
        }

        public void AddLine(BetterList<Vector3> linePoints, Color color)
        {
            // A polyline of n points has n - 1 segments, each needing 4 vertices and 6 indices, so
            // 3 points give 8 vertices and 12 indices. With fewer than two points the loop adds
            // nothing.
            _verts.Reserve(_verts.size + ((linePoints.size - 1) * 4));
            _uvs.Reserve(_verts.size + ((linePoints.size - 1) * 4));
            _cols.Reserve(_verts.size + ((linePoints.size - 1) * 4));
            _indices.Reserve(_verts.size + ((linePoints.size - 1) * 6));
            for (int index = 0; index < linePoints.size - 1; index++)
            {
                AddLine(MakeQuad(linePoints.buffer[index], linePoints.buffer[index + 1], _halfSize));
                // One color per corner keeps _cols the same length as _verts.
                for (var i = 0; i < 4; i++)
                {
                    _cols.Add(color);
                }
            }
        }

        public virtual void Flush()
        {
            // Clearing first keeps the old triangle list from pointing past the end of a shorter
            // vertex array, and vertices are assigned before triangles for the same reason.
            _mesh.Clear();
            _mesh.vertices = _verts.ToArray();
            _mesh.uv = _uvs.ToArray();
            _mesh.colors = _cols.ToArray();
            _mesh.triangles = _indices.ToArray();
            _mesh.RecalculateBounds();
        }

        /// <summary>
        /// Sets vec3 to the cross product of two other vectors.
        /// </summary>
        /// <param name="lhs">A Vector3 that represents the first vector.</param>
        /// <param name="rhs">A Vector3 that represents the second vector.</param>
        /// <param name="result">A Vector3 that represents the returned cross product of the two given vectors.</param>
        private static void CrossFast(Vector3 lhs, Vector3 rhs, ref Vector3 result)
        {
            result.Set(lhs.y * rhs.z - lhs.z * rhs.y, lhs.z * rhs.x - lhs.x * rhs.z, lhs.x * rhs.y - lhs.y * rhs.x);
        }

        /// <summary>
        /// Makes this vector have a magnitude of 1.
        /// </summary>
        private static void NormalizeFast(ref Vector3 result)
        {
            float magnitude = result.magnitude;
            if (magnitude > 0.00001f)
            {
                result.Set(result.x / magnitude, result.y / magnitude, result.z / magnitude);
            }
            else
            {
                result.Set(0, 0, 0);
            }
        }

        protected Vector3[] MakeQuad(Vector3 s, Vector3 e, float w)
        {
            // Example: s=(1,0,0), e=(1,1,0) and w=0.5 give _n = s x e = (0,0,1) and _l = _n x (e -
            // s) = (-1,0,0). That is a unit vector across the segment, lying in the plane through
            // the origin, s and e. The corners come out as q0=(0.5,0,0), q1=(1.5,0,0),
            // q2=(0.5,1,0) and q3=(1.5,1,0). If s, e and the origin lie on one line, _l becomes
            // zero and the corners fall onto s and e.
            CrossFast(s, e, ref _n);
            CrossFast(_n, e - s, ref _l);
            NormalizeFast(ref _l);

            Vector3 i = _l * -w;
            Vector3 n = _l * w;

            _q[0].Set(s.x + n.x, s.y + n.y, s.z + n.z);
            _q[1].Set(s.x + i.x, s.y + i.y, s.z + i.z);
            _q[2].Set(e.x + n.x, e.y + n.y, e.z + n.z);
            _q[3].Set(e.x + i.x, e.y + i.y, e.z + i.z);
            // The same array is returned on every call, so its contents hold only until the next
            // MakeQuad.
            return _q;
        }

        protected void AddLine(Vector3[] quad)
        {
            // Index of this quad's first vertex, taken before AddRange so the triangle indices
            // point at the new corners.
            int vertOffset = _verts.size;
            _verts.AddRange(quad);

            // u spans the quad's width and v its length, both counted in texture repeats. A 1 by 4
            // quad with _pixelMetrSize (8, 2) gets u = 0.125 and v = 2, so the texture tiles twice
            // along the segment.
            float uLength = (quad[0] - quad[1]).magnitude / _pixelMetrSize.x;
            float vLength = (quad[3] - quad[1]).magnitude / _pixelMetrSize.y;

            _uvs.Resize(vertOffset + 4);
            _uvs.buffer[vertOffset] = new Vector2(uLength, 0f);
            _uvs.buffer[vertOffset + 1] = new Vector2(0f, 0f);
            _uvs.buffer[vertOffset + 2] = new Vector2(uLength, vLength);
            _uvs.buffer[vertOffset + 3] = new Vector2(0f, vLength);

            int indicesOffset = _indices.size;
            _indices.Resize(_indices.size + 6);
            // Triangles (0,1,2) and (1,3,2), relative to the quad, cover it; corners 0 and 2 lie
            // on one side of the segment and 1 and 3 on the other.
            _indices.buffer[indicesOffset] = vertOffset;
            _indices.buffer[indicesOffset + 1] = vertOffset + 1;
            _indices.buffer[indicesOffset + 2] = vertOffset + 2;
            _indices.buffer[indicesOffset + 3] = vertOffset + 1;
            _indices.buffer[indicesOffset + 4] = vertOffset + 3;
            _indices.buffer[indicesOffset + 5] = vertOffset + 2;
        }
    }
}
