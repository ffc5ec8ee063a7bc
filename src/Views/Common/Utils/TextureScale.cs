/*
 * Resizes a Texture2D in place with point or bilinear sampling, spreading the rows over several
 * threads. The public entry points build an InputScaleData. ThreadedScale reads all source pixels
 * once, computes the source step per target pixel, and splits the target rows into contiguous
 * bands. PointScale or BilinearScale writes each band into one shared destination array. Workers
 * only read the source copy and write disjoint rows, so no lock is used. ThreadedScale waits for
 * every band's event before it resizes the texture and uploads the new pixels with Apply.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using UnityEngine;

using Object = UnityEngine.Object;


namespace Assets.Views.Common.Utils
{
    public class TextureScale
    {
        #region private classes
        private class InputScaleData
        {
            public Texture2D Texture;
            public int Width;
            public int Height;
            public ScaleAlgorithmType Algorithm;
            public ScaleType Type;
        }

        /// <summary>
        /// Width is the source width and the row stride into TexColors. NewColors is the
        /// Input.Width by Input.Height target, filled row by row.
        /// </summary>
        private class BaseImageData
        {
            public InputScaleData Input;
            public int Width;
            public float RatioX;
            public float RatioY;
            public Color[] TexColors;
            public Color[] NewColors;

            /// <summary>
            /// Computes the step in source pixels per target pixel, so Width must already hold the
            /// source width. Bilinear uses (source-1)/target so the last target sample lands on the
            /// last source index, e.g. 101 to 50 gives 2. Point uses source/target, e.g. 100 to 50
            /// gives 2.
            /// </summary>
            public void InitRatios()
            {
                var h = Input.Texture.height;

                switch (Input.Algorithm)
                {
                    case ScaleAlgorithmType.Bilinear:
                        {
                            RatioX = 1f / ((float)Input.Width / (Width - 1));
                            RatioY = 1f / ((float)Input.Height / (h - 1));
                            break;
                        }

                    case ScaleAlgorithmType.Point:
                        {
                            RatioX = (float)Width / Input.Width;
                            RatioY = (float)h / Input.Height;
                            break;
                        }
                }

                switch (Input.Type)
                {
                    // Both axes take the smaller step, e.g. steps of 2 and 4 both become 2.
                    case ScaleType.SaveRatio:
                        {
                            RatioX = RatioY = Math.Min(RatioX, RatioY);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Covers rows Start inclusive to End exclusive, plus the event that is set once those rows
        /// are written.
        /// </summary>
        private class ThreadData
        {
            public readonly int Start;
            public readonly int End;
            public BaseImageData Data;
            public readonly ManualResetEvent Event;

            public ThreadData(int s, int e)
            {
                Start = s;
                End = e;

                Event = new ManualResetEvent(false);
            }
        }


        #endregion


        #region static methods

        /// <summary>
        /// Algorithm is left at the enum's default value.
        /// </summary>
        public static void Point(Texture2D tex, int newWidth, int newHeight, ScaleType type)
        {
            ThreadedScale(new InputScaleData { Texture = tex, Width = newWidth, Height = newHeight, Type = type });
        }

        public static void Bilinear(Texture2D tex, int newWidth, int newHeight, ScaleType type)
        {
            ThreadedScale(new InputScaleData
                { Texture = tex, Width = newWidth, Height = newHeight, Algorithm = ScaleAlgorithmType.Bilinear, Type = type });
        }

        private static void ThreadedScale(InputScaleData input)
        {
            var imageData = new BaseImageData { Input = input, TexColors = input.Texture.GetPixels(), NewColors = new Color[input.Width * input.Height], Width = input.Texture.width };

            imageData.InitRatios();

            // There is at most one band per row, so every band has at least one row. A height of 0
            // gives 0 and takes the single-band path.
            var cores = Mathf.Min(SystemInfo.processorCount, input.Height);

            var waitHandles = new List<WaitHandle>(cores);

            if (cores > 1)
            {
                // Height 10 on 4 cores gives bands 0-2, 2-4 and 4-6 on the thread pool, and 6-10,
                // with the remainder, on this thread.
                var slice = input.Height / cores;

                int i;

                for (i = 0; i < cores - 1; i++)
                {
                    var threadData = new ThreadData(slice * i, slice * (i + 1)) { Data = imageData };

                    waitHandles.Add(threadData.Event);

                    ThreadPool.QueueUserWorkItem(GetAction(input.Algorithm), threadData);
                }

                var lastSliceData = new ThreadData(slice * i, input.Height) { Data = imageData };

                waitHandles.Add(lastSliceData.Event);

                // This band runs on the calling thread. Its event is in the list too, so WaitAll
                // returns only after every band is written.
                GetAction(input.Algorithm).Invoke(lastSliceData);
                WaitHandle.WaitAll(waitHandles.ToArray());
            }
            else
            {
                var threadData = new ThreadData(0, input.Height) { Data = imageData };

                GetAction(input.Algorithm).Invoke(threadData);
            }

            // The texture is resized to the target only now, so SetPixels gets a buffer of
            // matching length; Apply then uploads it.
            input.Texture.Resize(input.Width, input.Height);
            input.Texture.SetPixels(imageData.NewColors);
            input.Texture.Apply();
        }

        #endregion


        #region private methods

        /// <summary>
        /// Maps each target pixel to fractional source coordinates and blends the two neighbouring
        /// columns on the rows above and below, then blends those two results vertically. With
        /// RatioX 2.5, x 3 maps to 7.5: columns 7 and 8 at weight 0.5.
        /// </summary>
        private static void BilinearScale(object obj)
        {
            var threadData = (ThreadData)obj;

            var width = threadData.Data.Width;
            var newWidth = threadData.Data.Input.Width;
            var ratioY = threadData.Data.RatioY;
            var ratioX = threadData.Data.RatioX;
            var newColors = threadData.Data.NewColors;
            var texColors = threadData.Data.TexColors;

            for (var y = threadData.Start; y < threadData.End; y++)
            {
                var yFloor = (int)Mathf.Floor(y * ratioY);
                var y1 = yFloor * width;
                var y2 = (yFloor + 1) * width;
                var yw = y * newWidth;

                for (var x = 0; x < newWidth; x++)
                {
                    var xFloor = (int)Mathf.Floor(x * ratioX);
                    var xLerp = x * ratioX - xFloor;

                    newColors[yw + x] = ColorLerpUnclamped(
                        ColorLerpUnclamped(texColors[y1 + xFloor], texColors[y1 + xFloor + 1], xLerp),
                        ColorLerpUnclamped(texColors[y2 + xFloor], texColors[y2 + xFloor + 1], xLerp),
                        y * ratioY - yFloor
                    );
                }
            }

            // Without this signal, WaitAll in ThreadedScale would not return.
            threadData.Event.Set();
        }

        /// <summary>
        /// Nearest-neighbour copy: with both ratios 2, target x 3 on row 5 reads source column 6 on
        /// row 10.
        /// </summary>
        private static void PointScale(object obj)
        {
            var threadData = (ThreadData)obj;

            var width = threadData.Data.Width;
            var newWidth = threadData.Data.Input.Width;
            var ratioY = threadData.Data.RatioY;
            var ratioX = threadData.Data.RatioX;
            var newColors = threadData.Data.NewColors;
            var texColors = threadData.Data.TexColors;


            for (var y = threadData.Start; y < threadData.End; y++)
            {
                var thisY = (int)(ratioY * y) * width;
                var yw = y * newWidth;

                for (var x = 0; x < newWidth; x++)
                {
                    newColors[yw + x] = texColors[(int)(thisY + ratioX * x)];
                }
            }

            threadData.Event.Set();
        }

        /// <summary>
        /// Per-channel linear interpolation; neither the factor nor the result is clamped.
        /// </summary>
        private static Color ColorLerpUnclamped(Color c1, Color c2, float value)
        {
            return new Color(c1.r + (c2.r - c1.r) * value,
                c1.g + (c2.g - c1.g) * value,
                c1.b + (c2.b - c1.b) * value,
                c1.a + (c2.a - c1.a) * value);
        }

        /// <summary>
        /// Any other algorithm throws NotSupportedException before a band is queued.
        /// </summary>
        private static WaitCallback GetAction(ScaleAlgorithmType algorithm)
        {
            switch (algorithm)
            {
                case ScaleAlgorithmType.Bilinear:
                    return BilinearScale;

                case ScaleAlgorithmType.Point:
                    return PointScale;

                default:
                    throw new NotSupportedException();
            }
        }

        #endregion
    }
}
