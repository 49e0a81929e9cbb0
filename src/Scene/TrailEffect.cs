/*
 * Draws a trail behind the object with a LineRenderer that holds segment_count world-space points.
 * Every frame records the current position. While the buffer fills, unused vertices are collapsed
 * onto the newest point; once it is full, points shift one step toward index 0 and the newest
 * position goes last, so the line covers the last segment_count frames.
 */
using UnityEngine;

namespace TelteLor.Scene
{
    [RequireComponent(typeof(LineRenderer))]
    // 라인렌더러로 이동 궤적을 그리는 이펙트
    public class TrailEffect : MonoBehaviour
    {
        public int segment_count = 15;
        // 색상
        public Color color_begin;
        public Color color_end;
        // 굵기
        public float width_start;
        public float width_end;
        private LineRenderer lr;
        private Vector3[] pos_array;
        private int used_count;
        private Transform tr;

        void Start()
        {
            tr = this.transform;
            lr = this.gameObject.GetComponent<LineRenderer>();
            if (lr == null)
                lr = this.gameObject.AddComponent<LineRenderer>();
            lr.useWorldSpace = true;
            // Vertex count and buffer size are fixed here, so changing segment_count after Start
            // has no effect.
            lr.SetVertexCount(segment_count);
            lr.SetColors(color_begin, color_end);
            lr.SetWidth(width_start, width_end);
            used_count = 0;

            pos_array = new Vector3[segment_count];
        }

        void Update()
        {
            Vector3 cur_pos = tr.position;
            if (used_count < segment_count)
            {
                pos_array[used_count] = cur_pos;
                used_count++;

                for (int i = 0; i < segment_count; ++i)
                {
                    if (i < used_count)
                    {
                        lr.SetPosition(i, pos_array[i]);
                    }
                    else
                    {
                        // For example, with segment_count 15 after 3 frames, vertices 3 to 14 all
                        // sit on the third recorded position, so nothing trails to the origin.
                        lr.SetPosition(i, pos_array[used_count - 1]);
                    }
                }
            }
            else
            {
                for (int i = 0; i < segment_count; ++i)
                {
                    // Drops the oldest point; every frame after the buffer fills costs a full
                    // shift of segment_count entries.
                    if (i < segment_count - 1)
                        pos_array[i] = pos_array[i + 1];
                    else
                        pos_array[i] = cur_pos;

                    lr.SetPosition(i, pos_array[i]);
                }
            }
        }
    }
}
