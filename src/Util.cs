/*
 * General static helpers with no state. They cover clamping and angle normalization, integer and
 * float random picks built on UnityEngine.Random, array shuffling, and Hermite and Bezier curve
 * evaluation. They also provide Gaussian sampling, child lookup, wildcard matching, and string
 * conversions for file names and fixed-layout timestamps.
 */
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;

namespace TelteLor
{
    public class Util
    {
        public static float Clamp(float v, float vmin, float vmax)
        {
            if (v < vmin)
                return vmin;
            if (v > vmax)
                return vmax;

            return v;
        }

        /// <summary>
        /// Mathf.Atan2 treats its first argument as the y component; the result is in degrees,
        /// normalized to [0, 360).
        /// </summary>
        public static float Atan2(float x, float y)
        {
            float r = Mathf.Atan2(x, y) * Mathf.Rad2Deg;
            r = NormalizeAngle(r);
            return r;
        }

        public static float NormalizeAngle(float x)
        {
            // C# % keeps the sign of the dividend, so -90 stays -90 here and becomes 270 below.
            x %= 360f;

            if (x < 0.0f)
                x += 360f;

            return x;
        }

        /// <summary>
        /// Returns an integer in [begin, end] inclusive: the float draw covers [begin, end + 0.9]
        /// and flooring maps it down, e.g. (0, 2) draws up to 2.9 and yields 0, 1 or 2.
        /// </summary>
        public static int IntRandom(int begin, int end)
        {
            return Mathf.FloorToInt(Random.Range(begin, end + 0.9f));
        }

        /// <summary>
        /// Redraws until the value differs from except; when begin equals end, that value is
        /// returned even if it equals except.
        /// </summary>
        public static int IntRandom(int begin, int end, int except)
        {
            if (begin == end)
                return begin;

            for (;;)
            {
                int rv = Util.IntRandom(begin, end);
                if (rv != except)
                    return rv;
            }

        }

        public static float FloatRandom(float begin, float end)
        {
            return Random.Range(begin, end);
        }

        public static bool BoolRandom(float ratio)
        {
            // A ratio of 1 or more always returns true; a ratio of 0 returns true only when the
            // draw is exactly 0.
            return Random.Range(0f, 1f) <= ratio;
        }

        public static System.Object RandomSelect(System.Object[] array)
        {
            if (array.Length == 0)
                return null;

            return array[Util.IntRandom(0, array.Length - 1)];
        }

        public static int RandomSelect(int[] array)
        {
            // An empty array gives 0, which can't be told apart from a picked 0.
            if (array.Length == 0)
                return 0;

            return array[Util.IntRandom(0, array.Length - 1)];
        }

        public static System.Object RandomSelect(ArrayList array)
        {
            if (array.Count == 0)
                return null;

            return array[Util.IntRandom(0, array.Count - 1)];
        }

        public static int[] ShuffleArray(int length)
        {
            int[] arr = new int[length];
            for (int i = 0; i < length; ++i)
            {
                arr[i] = i;
            }
            // Starting from the identity order, swaps two distinct random positions 2 * length
            // times; length 1 swaps index 0 with itself via the begin == end shortcut, and length
            // 0 returns an empty array.
            for (int i = 0; i < length * 2; ++i)
            {
                int t = 0;
                int index1 = Util.IntRandom(0, length - 1);
                int index2 = Util.IntRandom(0, length - 1, index1);
                t = arr[index1];
                arr[index1] = arr[index2];
                arr[index2] = t;
            }
            return arr;
        }

        /// <summary>
        /// Cubic Hermite curve: returns P at t = 0 and Q at t = 1, with tangents DP and DQ there; A
        /// and B are the quadratic and cubic coefficients, evaluated in nested form.
        /// </summary>
        public static Vector3 BezierInterpolation(float t, Vector3 P, Vector3 DP, Vector3 Q, Vector3 DQ)
        {
            Vector3 A = ((Q - P) * 3.0f) - (DQ + (DP * 2.0f));
            Vector3 B = DP + DQ - ((Q - P) * 2.0f);

            return P + (DP + (A + B * t) * t) * t;
        }

        /// <summary>
        /// Standard cubic Bezier, but with a different argument order: the third argument is the
        /// end point and the fourth is the second control point.
        /// </summary>
        public static Vector3 BezierInterpolation2(float t, Vector3 p0, Vector3 p1, Vector3 p3, Vector3 p2)
        {
            float nt = 1.0f - t;

            float t2 = t * t;
            float nt2 = nt * nt;
            float nt3 = nt2 * nt;
            float t3 = t2 * t;

            Vector3 answer = nt3 * p0;
            answer += 3 * nt2 * t * p1;
            answer += 3 * nt * t2 * p2;
            answer += t3 * p3;

            return answer;
        }


        public static void Swap(ref float a, ref float b)
        {
            float t = b;
            b = a;
            a = t;
        }

        public static float gaussianRandom()
        {
            float x1, x2, w;		// first select a point in the unit circle
            do
            {
                do
                {
                    x1 = 2.0f * Random.value - 1.0f;
                    x2 = 2.0f * Random.value - 1.0f;
                    w = x1 * x1 + x2 * x2;
                } while (w >= 1.0f);
                // if the point is outside the unit circle, try again...
            } while (w == 0);
            // because of the logarithm below
            
            // then map that point onto the normal distribution using
            // the Box/Muller transform:
            w = Mathf.Sqrt(-2.0f * Mathf.Log(w) / w);

            // Return the standard normally distributed variable:
            return (x1 * w);
            // don't need to calculate the conjugate: too expensive
        }

        public static float gaussianRandomUnit()
        {
            float r = gaussianRandom();
            r = r / 6.0f + 0.5f; // an insanely conservative range, almost always ( > 99.99%) lies between 0 and 1.
            return Util.Clamp(r, 0f, 1f);
        }

        public static Transform FindChild(GameObject o, string name)
        {
            // Includes inactive objects and o itself, and returns the first match in
            // GetComponentsInChildren order.
            Transform[] ts = o.GetComponentsInChildren<Transform>(true);
            foreach (Transform t in ts)
                if (t.name == name)
                    return t;
            return null;
        }

        public static Regex WildcardToRegex(string pattern)
        {
            // Regex.Escape turns * and ? into \* and \?, which are then swapped for .* and .; e.g.
            // *.txt becomes ^.*\.txt$, matched against the whole string.
            return new Regex("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$");
        }

        public static Color MoveTowards(Color cur, Color target, float d)
        {
            return new Color
            {
                r = Mathf.MoveTowards(cur.r, target.r, d),
                g = Mathf.MoveTowards(cur.g, target.g, d),
                b = Mathf.MoveTowards(cur.b, target.b, d),
                a = Mathf.MoveTowards(cur.a, target.a, d)
            };
        }

        public static string MakeFilePathFromURL(string url)
        {
            string r = url;
            // Different URLs can yield the same name, since all of these characters map to '_'.
            char[] replaces = { ':', '?', '%', '$', '=', '&', ',', '/' };
            foreach (char rc in replaces)
            {
                r = r.Replace(rc, '_');
            }
            return r;
        }

        public static System.DateTime FastParseDateTime(string src)
        {
            // Reads digits at fixed positions of a yyyy?MM?dd?HH?mm?ss layout and ignores the
            // separators at indexes 4, 7, 10, 13 and 16. Characters are not checked as digits, a
            // shorter string throws IndexOutOfRangeException, and out-of-range fields throw from
            // the DateTime constructor.
            int iYear   = (src[0] - '0') * 1000 + (src[1] - '0') * 100 + (src[2] - '0') * 10 + (src[3] - '0');
            int iMonth  = (src[5] - '0') * 10 + (src[6] - '0');
            int iDay    = (src[8] - '0') * 10 + (src[9] - '0');
            int iHour   = (src[11] - '0') * 10 + (src[12] - '0');
            int iMinute = (src[14] - '0') * 10 + (src[15] - '0');
            int iSecond = (src[17] - '0') * 10 + (src[18] - '0');
            return new System.DateTime(iYear, iMonth, iDay, iHour, iMinute, iSecond);
        }
    }
}
