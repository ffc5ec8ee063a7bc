/*
 * Builds mesh outlines for regions on an offset hex grid, where each cell holds a region id and
 * borders are drawn between cells whose ids differ. Init(Hexagon) must run first: it stores the
 * hex size and precomputes six edge quads and six joining quads for a hexagon shrunk by SizeScale.
 * CalculateGeometry walks the grid and appends a shifted copy of a cached quad for each border
 * found, then Flush loads the result into the mesh. In OneLine mode lines are white and each
 * border between two cells is drawn from only one of them. Otherwise lines take per-cell colours
 * and cells with id -1 are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Map.Towers
{
    public class BorderRender : LinesRenderer
    {
        //всё для верхней границы очевидно, по часовой стрелки движемся. [0] - левый верт.
        //направления тоже по часовой стрелки идут
        private static readonly int[] CheckXeven = new[] { 1, 0, -1, 0, 1, 1 };
        private static readonly int[] CheckYeven = new[] { 1, 1, 0, -1, -1, 0 };
        private static readonly int[] CheckXodd = new[] { 0, -1, -1, -1, 0, 1 };
        private static readonly int[] CheckYodd = new[] { 1, 1, 0, -1, -1, 0 };

        private float _hexWidth;
        private float _hexHeight;
        private float _hexHalfWidth;

        /// <summary>
        /// Hexagons are outlined at this fraction of the template size, leaving a gap between
        /// neighbours that the joining quads span.
        /// </summary>
        public float SizeScale = 0.9f;
        public bool OneLine = true;
        /// <summary>
        /// Per direction, a quad from shrunk corner i to the matching corner of the neighbour in
        /// that direction; used only when OneLine is false.
        /// </summary>
        private readonly Geometry[] _bordersUniting = new Geometry[6];
        /// <summary>
        /// Per direction, a quad along the edge from corner i to corner i+1.
        /// </summary>
        private readonly Geometry[] _borders = new Geometry[6];

        private IdToColorDelegate _idToColorFunc;


        private void CacheBordersLines(Hexagon template)
        {
            Vector3[] uppVert = new Vector3[6];
            for (int i = 0; i < 6; ++i)
            {
                uppVert[i] = Hexagon.Corner(template.Center, template.Size * SizeScale, i);
            }

            Vector3 uniteShift = new Vector3();
            for (int i = 0; i < 6; i++)
            {
                int checkCoordX = CheckXeven[i];
                int checkCoordY = CheckYeven[i];
                // The neighbour's corner two steps back, e.g. i = 0 gives 4 and i = 1 gives 5.
                int prevInd = ((i - 2)%6 + 6)%6;

                // Offset to neighbour i, taken from the even-row table. The half-width term is
                // zero for an even neighbour row and half a hex left otherwise. For example,
                // direction 0 (1, 1) lands on odd row 1, giving x = width - halfWidth and y =
                // height.
                uniteShift.Set(checkCoordX*_hexWidth + ((checkCoordY%2 == 0) ? _hexHalfWidth : 0) - _hexHalfWidth,
                    checkCoordY*_hexHeight, 0);
                _bordersUniting[i] = CalculateLineGeometry(uppVert[i], uppVert[prevInd] + uniteShift);
                _borders[i] = CalculateLineGeometry(uppVert[i], uppVert[(i + 1)%6]);
            }
        }

        private Geometry CalculateLineGeometry(Vector3 from, Vector3 to)
        {
            Geometry geometry = new Geometry();
            var lineVerts = MakeQuad(from, to, _halfSize);
            geometry.Verts.AddRange(lineVerts);
            // UVs grow with the quad's side lengths, measured in _pixelMetrSize units, so texture
            // coordinates scale with line size.
            float a = (lineVerts[0] - lineVerts[1]).magnitude / _pixelMetrSize.x;
            float b = (lineVerts[3] - lineVerts[1]).magnitude / _pixelMetrSize.y;
            geometry.Uvs.Resize(4);
            geometry.Uvs.buffer[0].Set(a, 0);
            geometry.Uvs.buffer[1].Set(0, 0);
            geometry.Uvs.buffer[2].Set(a, b);
            geometry.Uvs.buffer[3].Set(0, b);
            return geometry;
        }

        private void AddBorderGeometry(Geometry geomToFill, Geometry border, Vector2 shift, Color color)
        {
            // Appends the cached quad translated by shift; new vertices start at the old count, so
            // the indices below address them.
            int oldVertCount = geomToFill.Verts.size;

            geomToFill.Verts.Resize(geomToFill.Verts.size + 4);
            geomToFill.Verts.buffer[oldVertCount].Set(border.Verts.buffer[0].x + shift.x, 
                border.Verts.buffer[0].y + shift.y, 0);
            geomToFill.Verts.buffer[oldVertCount + 1].Set(border.Verts.buffer[1].x + shift.x,
                border.Verts.buffer[1].y + shift.y, 0);
            geomToFill.Verts.buffer[oldVertCount + 2].Set(border.Verts.buffer[2].x + shift.x,
                border.Verts.buffer[2].y + shift.y, 0);
            geomToFill.Verts.buffer[oldVertCount + 3].Set(border.Verts.buffer[3].x + shift.x,
                border.Verts.buffer[3].y + shift.y, 0);

            geomToFill.Uvs.Resize(oldVertCount + 4);
            geomToFill.Uvs.buffer[oldVertCount] = border.Uvs.buffer[0];
            geomToFill.Uvs.buffer[oldVertCount + 1] = border.Uvs.buffer[1];
            geomToFill.Uvs.buffer[oldVertCount + 2] = border.Uvs.buffer[2];
            geomToFill.Uvs.buffer[oldVertCount+3] = border.Uvs.buffer[3];
            
            // Vertex colours are written only when OneLine is false.
            if (!OneLine)
            {
                geomToFill.Colors.Resize(oldVertCount + 4);
                geomToFill.Colors.buffer[oldVertCount] = color;
                geomToFill.Colors.buffer[oldVertCount + 1] = color;
                geomToFill.Colors.buffer[oldVertCount + 2] = color;
                geomToFill.Colors.buffer[oldVertCount + 3] = color;
            }

            int oldIndCount = geomToFill.Indices.size;
            // Each quad adds two triangles, (0,1,2) and (1,3,2).
            geomToFill.Indices.Resize(geomToFill.Indices.size + 6);
            geomToFill.Indices.buffer[oldIndCount] = oldVertCount;
            geomToFill.Indices.buffer[oldIndCount + 1] = oldVertCount + 1;
            geomToFill.Indices.buffer[oldIndCount + 2] = oldVertCount + 2;
            geomToFill.Indices.buffer[oldIndCount + 3] = oldVertCount + 1;
            geomToFill.Indices.buffer[oldIndCount + 4] = oldVertCount + 3;
            geomToFill.Indices.buffer[oldIndCount + 5] = oldVertCount + 2;
        }


        /// <summary>
        /// Width and height must be set before CacheBordersLines, which uses them for the joining
        /// offsets.
        /// </summary>
        public void Init(Hexagon template)
        {
            _hexWidth = template.Width;
            _hexHeight = template.Height;
            _hexHalfWidth = _hexWidth*0.5f;
            Init();
            CacheBordersLines(template);
        }

        /// <summary>
        /// This empty override keeps the base Awake from running; setup happens in Init(Hexagon)
        /// instead.
        /// </summary>
        protected override void Awake()
        {
        }

        public void SetColorConvertFunc(IdToColorDelegate func)
        {
            _idToColorFunc = func;
        }

        /// <summary>
        /// White when no delegate is set.
        /// </summary>
        private Color IdToColor(long id)
        {
            return _idToColorFunc != null ? _idToColorFunc(id) : Color.white;
        }

        /// <summary>
        /// data is column-major: cell (i, j), with column i &lt; width and row j &lt; height, sits
        /// at i*height + j. geomToFill is cleared first, except when width or height is zero, in
        /// which case it is returned unchanged.
        /// </summary>
        public void CalculateGeometry(Geometry geomToFill, BetterList<long> data, int width, int height)
        {
            if (width == 0 || height == 0)
            {
                return;
            }

            geomToFill.Clear();
            Vector2 shift = Vector2.zero;

            int[] checkX = CheckXeven;
            int[] checkY = CheckYeven;
            // In OneLine mode the last three edges are drawn only at the grid boundary, as inside
            // the grid they belong to neighbours that check them.
            int checkSize = checkX.Length;
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    // In coloured mode, cells with id -1 get no borders of their own.
                    if(!OneLine && data[i*height + j] == -1)
                        continue;
                    // The parity of row j picks the neighbour tables.
                    bool xIsEven = j%2 == 0;
                    checkX = xIsEven ? CheckXeven : CheckXodd;
                    checkY = xIsEven ? CheckYeven : CheckYodd;

                    Color color = OneLine ? Color.white : IdToColor(data[i*height + j]);
                    for (int index = 0; index < checkSize; ++index)
                    {
                        int checkCoordX = i + checkX[index];
                        int checkCoordY = j + checkY[index];
                        if (OneLine && index >= 3 && checkCoordX < width && checkCoordX >= 0 &&
                            checkCoordY < height && checkCoordY >= 0)
                        {
                            continue;
                        }
                        // A border is drawn when the neighbour is off the grid or in another
                        // region. For example, cell (0, 0) in direction 2 checks column -1 and
                        // always gets that edge.
                        if (checkCoordX >= width || checkCoordX < 0 || 
                            checkCoordY >= height || checkCoordY < 0 || 
                            data[i*height + j] != data[checkCoordX*height + checkCoordY])
                        {
                            // Cell origin: columns are spaced by hex width and rows by hex height,
                            // with even rows pushed half a hex right.
                            shift.Set(i*_hexWidth + (xIsEven ? _hexHalfWidth : 0),
                                j*_hexHeight);
                            AddBorderGeometry(geomToFill, _borders[index], shift, color);
                            continue;
                        }

                        if (OneLine)
                        {
                            continue;
                        }

                        // Both cells are in the same region. Looking from that neighbour two
                        // directions back, the joining quad is added when that cell is off the
                        // grid or in a different region.
                        int prevInd = ((index - 2) % 6 + 6) % 6;
                        bool xPrevIsEven = checkCoordY%2 == 0;
                        int[] checkPrevX = xPrevIsEven ? CheckXeven : CheckXodd;
                        int[] checkPrevY = xPrevIsEven ? CheckYeven : CheckYodd;
                        int checkPrevCoordX = checkCoordX + checkPrevX[prevInd];
                        int checkPrevCoordY = checkCoordY + checkPrevY[prevInd];

                        if (checkPrevCoordX >= width || checkPrevCoordX < 0
                            || checkPrevCoordY >= height || checkPrevCoordY < 0
                            || data[checkCoordX * height + checkCoordY] !=
                                data[checkPrevCoordX*height + checkPrevCoordY])
                        {
                            shift.Set(i * _hexWidth + (xIsEven ? _hexHalfWidth : 0),
                                j * _hexHeight);
                            AddBorderGeometry(geomToFill, _bordersUniting[index], shift, color);
                        }
                    }
                }
            }
        }

        public void Flush(Geometry geometry)
        {
            // Replaces all mesh data with the accumulated geometry.
            _mesh.Clear();
            _mesh.vertices = geometry.Verts.ToArray();
            _mesh.uv = geometry.Uvs.ToArray();
            _mesh.colors = geometry.Colors.ToArray();
            _mesh.triangles = geometry.Indices.ToArray();

            _mesh.RecalculateBounds();
            // false keeps the mesh data readable after upload.
            _mesh.UploadMeshData(false);
        }
        /// <summary>
        /// Maps a region id to its outline colour when OneLine is false.
        /// </summary>
        public delegate Color IdToColorDelegate(long id);
    }
}
