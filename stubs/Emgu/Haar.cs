// Stand-in for Emgu CV 2.x's Haar cascade functions (OpenCV's cvLoad of an old-format
// "opencv-haar-classifier" XML file and cvHaarDetectObjects), done in managed code: integral,
// squared and 45-degree tilted integral images, variance-normalised stage sums, a window scan over
// growing scales and the grouping of neighbouring hits.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public static class CvInvoke
    {
        /// <summary>Loads a Haar cascade file; a handle of it, or IntPtr.Zero when the file is no cascade.</summary>
        public static IntPtr cvLoad(string fileName, IntPtr memstorage, string name, IntPtr realName)
        {
            HaarClassifier cascade;
            try { cascade = HaarClassifier.Load(fileName); }
            catch (Exception e) when (e is XmlException || e is FormatException || e is NullReferenceException) { return IntPtr.Zero; }
            return cascade == null ? IntPtr.Zero : GCHandle.ToIntPtr(GCHandle.Alloc(cascade));
        }

        public static void cvReleaseHaarClassifierCascade(ref IntPtr cascade)
        {
            if (cascade != IntPtr.Zero) GCHandle.FromIntPtr(cascade).Free();
            cascade = IntPtr.Zero;
        }

        internal static HaarClassifier GetCascade(IntPtr cascade)
        {
            if (cascade == IntPtr.Zero) throw new CvException("The Haar cascade is not loaded");
            return (HaarClassifier)GCHandle.FromIntPtr(cascade).Target;
        }
    }

    internal sealed class HaarClassifier
    {
        private sealed class Node
        {
            public int[][] Rects;       // x, y, width, height in the window of the cascade
            public double[] Weights;
            public bool Tilted;
            public double Threshold, LeftVal, RightVal;
            public int Left = -1, Right = -1;   // child nodes of a tree; -1: the value is taken
        }

        private sealed class Stage
        {
            public double Threshold;
            public Node[][] Trees;
        }

        private int width, height;
        private Stage[] stages;

        internal static HaarClassifier Load(string fileName)
        {
            var doc = new XmlDocument();
            doc.Load(fileName);
            var root = doc.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault();
            if (root == null || root.GetAttribute("type_id") != "opencv-haar-classifier")
                return null;
            var size = Numbers(root["size"].InnerText);
            return new HaarClassifier
            {
                width = (int)size[0],
                height = (int)size[1],
                stages = Items(root["stages"]).Select(s => new Stage
                {
                    Threshold = Number(s["stage_threshold"]),
                    Trees = Items(s["trees"]).Select(t => Items(t).Select(ReadNode).ToArray()).ToArray()
                }).ToArray()
            };
        }

        private static Node ReadNode(XmlElement n)
        {
            var rects = Items(n["feature"]["rects"]).Select(r => Numbers(r.InnerText)).ToArray();
            return new Node
            {
                Rects = rects.Select(r => new[] { (int)r[0], (int)r[1], (int)r[2], (int)r[3] }).ToArray(),
                Weights = rects.Select(r => r[4]).ToArray(),
                Tilted = n["feature"]["tilted"].InnerText.Trim() == "1",
                Threshold = Number(n["threshold"]),
                LeftVal = n["left_val"] != null ? Number(n["left_val"]) : 0,
                RightVal = n["right_val"] != null ? Number(n["right_val"]) : 0,
                Left = n["left_node"] != null ? (int)Number(n["left_node"]) : -1,
                Right = n["right_node"] != null ? (int)Number(n["right_node"]) : -1,
            };
        }

        private static IEnumerable<XmlElement> Items(XmlElement list)
        {
            return list.ChildNodes.OfType<XmlElement>();
        }

        private static double Number(XmlElement e)
        {
            return double.Parse(e.InnerText.Trim(), CultureInfo.InvariantCulture);
        }

        private static double[] Numbers(string text)
        {
            return text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>Scans the grey image (w x h, row by row) with windows from the cascade's size
        /// (and at least minSize) growing by scaleFactor; groups the hits, keeping groups of at
        /// least minNeighbors hits (all hits ungrouped when it is 0).</summary>
        internal MCvAvgComp[] Detect(byte[] grey, int w, int h, double scaleFactor, int minNeighbors, Size minSize)
        {
            // Integral images with one extra row and column of zeros; the tilted one has a margin
            // of h + 1 columns on each side, as tilted rectangles reach out sideways.
            int m = h + 1, tw = w + 1 + 2 * m;
            var sum = new long[(w + 1) * (h + 1)];
            var sqsum = new double[(w + 1) * (h + 1)];
            var tilted = new long[tw * (h + 1)];
            for (int y = 1; y <= h; y++)
            {
                long rs = 0; double rq = 0;
                for (int x = 1; x <= w; x++)
                {
                    int p = grey[(y - 1) * w + x - 1];
                    rs += p; rq += p * p;
                    sum[y * (w + 1) + x] = sum[(y - 1) * (w + 1) + x] + rs;
                    sqsum[y * (w + 1) + x] = sqsum[(y - 1) * (w + 1) + x] + rq;
                }
                // tilted(X, Y): sum of pixels (x, y) with y < Y and |x - X + 1| <= Y - y - 1
                for (int x = 1; x < tw - 1; x++)
                {
                    int ix = x - m - 1;   // image column of X - 1
                    long v = tilted[(y - 1) * tw + x - 1] + tilted[(y - 1) * tw + x + 1] + Pixel(grey, w, ix, y - 1) + Pixel(grey, w, ix, y - 2);
                    if (y >= 2) v -= tilted[(y - 2) * tw + x];
                    tilted[y * tw + x] = v;
                }
            }
            long Sum(int x, int y, int rw, int rh) =>
                sum[y * (w + 1) + x] - sum[y * (w + 1) + x + rw] - sum[(y + rh) * (w + 1) + x] + sum[(y + rh) * (w + 1) + x + rw];
            long T(int x, int y) => tilted[y * tw + x + m];
            long TiltedSum(int x, int y, int rw, int rh) =>
                T(x, y) - T(x + rw, y + rw) - T(x - rh, y + rh) + T(x + rw - rh, y + rw + rh);

            var hits = new List<Rectangle>();
            for (double factor = 1; ; factor *= scaleFactor)
            {
                int winW = (int)Math.Round(width * factor), winH = (int)Math.Round(height * factor);
                if (winW > w || winH > h) break;
                if (winW < minSize.Width || winH < minSize.Height) continue;

                // The window less a border of one cascade pixel normalises the sums.
                int ex = (int)Math.Round(factor), ew = (int)Math.Round((width - 2) * factor), eh = (int)Math.Round((height - 2) * factor);
                double weightScale = 1.0 / (ew * eh);
                var scaled = stages.Select(s => s.Trees.Select(t => t.Select(n => Scale(n, factor, weightScale)).ToArray()).ToArray()).ToArray();

                // The rounded rectangles may reach a pixel past the window: the scan keeps them in.
                var all = scaled.SelectMany(t => t).SelectMany(t => t).SelectMany(n => n.Rects.Select(r => (n.Tilted, r))).ToList();
                int reachX = Math.Max(winW, all.Max(t => t.r[0] + t.r[2]));
                int reachY = Math.Max(winH, all.Max(t => t.r[1] + t.r[3] + (t.Tilted ? t.r[2] : 0)));
                double step = Math.Max(2, factor);
                for (double fy = 0; fy + reachY <= h; fy += step)
                    for (double fx = 0; fx + reachX <= w; fx += step)
                    {
                        int x = (int)Math.Round(fx), y = (int)Math.Round(fy);
                        if (x + reachX > w || y + reachY > h) continue;
                        int q0 = (y + ex) * (w + 1) + x + ex, q1 = q0 + ew, q2 = q0 + eh * (w + 1), q3 = q2 + ew;
                        double mean = Sum(x + ex, y + ex, ew, eh) * weightScale;
                        double variance = (sqsum[q0] - sqsum[q1] - sqsum[q2] + sqsum[q3]) * weightScale - mean * mean;
                        double nf = variance > 0 ? Math.Sqrt(variance) : 1;

                        bool found = true;
                        for (int s = 0; s < stages.Length && found; s++)
                        {
                            double stageSum = 0;
                            foreach (var tree in scaled[s])
                            {
                                int i = 0;
                                while (true)
                                {
                                    var n = tree[i];
                                    double val = 0;
                                    for (int k = 0; k < n.Rects.Length; k++)
                                    {
                                        var r = n.Rects[k];
                                        val += n.Weights[k] * (n.Tilted ? TiltedSum(x + r[0], y + r[1], r[2], r[3]) : Sum(x + r[0], y + r[1], r[2], r[3]));
                                    }
                                    bool left = val < n.Threshold * nf;
                                    int next = left ? n.Left : n.Right;
                                    if (next < 0) { stageSum += left ? n.LeftVal : n.RightVal; break; }
                                    i = next;
                                }
                            }
                            found = stageSum >= stages[s].Threshold;
                        }
                        if (found) hits.Add(new Rectangle(x, y, winW, winH));
                    }
            }
            return Group(hits, minNeighbors);
        }

        private static int Pixel(byte[] grey, int w, int x, int y)
        {
            return x >= 0 && x < w && y >= 0 ? grey[y * w + x] : 0;
        }

        /// <summary>The node with its rectangles scaled to the window; the weights normalised by
        /// the window area (tilted ones cover twice their width x height) and the first set so
        /// the weighted areas add up to zero.</summary>
        private static Node Scale(Node n, double factor, double weightScale)
        {
            var rects = n.Rects.Select(r => r.Select(v => (int)Math.Round(v * factor)).ToArray()).ToArray();
            var weights = (double[])n.Weights.Clone();
            double sum0 = 0;
            for (int k = 1; k < rects.Length; k++) sum0 += weights[k] * rects[k][2] * rects[k][3];
            weights[0] = -sum0 / (rects[0][2] * rects[0][3]);
            double correction = weightScale * (n.Tilted ? 0.5 : 1);
            return new Node
            {
                Rects = rects,
                Weights = weights.Select(x => x * correction).ToArray(),
                Tilted = n.Tilted,
                Threshold = n.Threshold,
                LeftVal = n.LeftVal,
                RightVal = n.RightVal,
                Left = n.Left,
                Right = n.Right,
            };
        }

        /// <summary>Joins hits whose sides lie within a fifth of their size of each other,
        /// averages each group, keeps the groups of at least minNeighbors hits and drops a group
        /// lying inside a stronger one.</summary>
        private static MCvAvgComp[] Group(List<Rectangle> hits, int minNeighbors)
        {
            if (minNeighbors <= 0)
                return hits.Select(r => new MCvAvgComp { rect = r, neighbors = 1 }).ToArray();
            var label = Enumerable.Range(0, hits.Count).ToArray();
            int Find(int i) => label[i] == i ? i : (label[i] = Find(label[i]));
            for (int i = 0; i < hits.Count; i++)
                for (int j = 0; j < i; j++)
                {
                    Rectangle a = hits[i], b = hits[j];
                    double d = 0.2 * (Math.Min(a.Width, b.Width) + Math.Min(a.Height, b.Height)) * 0.5;
                    if (Math.Abs(a.X - b.X) <= d && Math.Abs(a.Y - b.Y) <= d && Math.Abs(a.Right - b.Right) <= d && Math.Abs(a.Bottom - b.Bottom) <= d)
                        label[Find(i)] = Find(j);
                }
            var groups = hits.Select((r, i) => (r, c: Find(i))).GroupBy(h => h.c)
                .Where(g => g.Count() >= minNeighbors)
                .Select(g =>
                {
                    int n = g.Count();
                    int Avg(Func<Rectangle, int> v) => (g.Sum(h => v(h.r)) * 2 + n) / (2 * n);
                    return new MCvAvgComp { rect = new Rectangle(Avg(r => r.X), Avg(r => r.Y), Avg(r => r.Width), Avg(r => r.Height)), neighbors = n };
                }).ToList();
            return groups.Where(a => !groups.Any(b =>
            {
                int d = (int)Math.Round(b.rect.Width * 0.2);
                return !a.Equals(b) && (b.neighbors > Math.Max(3, a.neighbors) || a.neighbors < 3)
                    && a.rect.X >= b.rect.X - d && a.rect.Y >= b.rect.Y - d
                    && a.rect.Right <= b.rect.Right + d && a.rect.Bottom <= b.rect.Bottom + d;
            })).OrderByDescending(a => a.neighbors).ToArray();
        }
    }
}
