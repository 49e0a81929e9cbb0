/*
 * Draws a jittering lightning line that grows as the object moves. Each time the object is at
 * least min_distance from the last recorded point, a vertex is appended, up to max_pos_count,
 * after which the line stops growing. Vertex 0 follows origin when it is set, and the newest
 * vertex stays on its recorded position. Interior vertices are displaced randomly every frame, or,
 * when jitter_interval is positive, glide toward new random targets chosen every jitter_interval
 * seconds.
 */
using UnityEngine;

namespace TelteLor.Scene
{
    [RequireComponent(typeof(LineRenderer))]
    // 유니티용 심플 체인 라이트닝 이펙트
    public class TrailLightningEffect : MonoBehaviour
    {
        public float min_distance = 0.1f;
        public float width = 0.2f;
        public int max_pos_count = 50;
        public Material material;
        public float jitter = 1.0f;                     // 얼마나 떨림 현상을 줄건지?
        /// <summary>
        /// Read in Awake to allocate the interpolation arrays, which exist only if this is positive
        /// at that point.
        /// </summary>
        public float jitter_interval = 0.0f;            // 떨림 현상 발생 간격. 이 값이 0보다 클 경우 보간떨림으로 바뀐다.
        /// <summary>
        /// Units per second that interpolated points move toward their targets.
        /// </summary>
        public float jitter_speed = 2.0f;               // jitter이 보간떨림일때 효과 속도
        public Transform origin;                        // 기준이 되는 트랜스폼. 시작 위치로 사용한다
        private Vector3 last_pos;
        private LineRenderer lr;
        private Vector3[] pos_list;
        private int pos_index;
        private Transform tr;
        private Vector3[] target_pos_list;          // 보간 떨림일 때 타겟 위치
        private Vector3[] cur_pos_list;             // 보간 떨림일 때 보간 중인 현재 위치
        private float next_jitter_time;
        private Transform cam_tr;

        void Awake()
        {
            pos_list = new Vector3[max_pos_count];
            if (jitter_interval > 0)
            {
                target_pos_list = new Vector3[max_pos_count];
                cur_pos_list = new Vector3[max_pos_count];
            }

            tr = this.transform;
            last_pos = tr.position;

            lr = this.GetComponent<LineRenderer>();
            lr.castShadows = false;
            lr.receiveShadows = false;
            lr.material = material;

            lr.SetVertexCount(1);
            lr.SetWidth(width, width);
            lr.SetPosition(0, last_pos);
            lr.useWorldSpace = true;

            // Vertex 0 is the starting position, so recording resumes at index 1.
            pos_list[pos_index] = last_pos;
            pos_index = 1;
            next_jitter_time = 0;

            cam_tr = Camera.main.transform;
        }

        void Start()
        {
            // 컴포넌트 초기화
            last_pos = tr.position;
            // Repeated because the object may have moved between Awake and Start.
            pos_list[0] = last_pos;
            pos_index = 1;
            lr.SetPosition(0, last_pos);
        }

        static public Vector3 AddVectorJitter(Vector3 vector, float jitter)
        {
            // Each axis gets its own uniform offset in ± jitter, so the point lands anywhere in a
            // cube of half-size jitter around it.
            vector += Vector3.left * Random.Range(-jitter, jitter);
            vector += Vector3.up * Random.Range(-jitter, jitter);
            vector += Vector3.forward * Random.Range(-jitter, jitter);

            return vector;
        }

        static public Vector3 AddVectorJitterDir(Vector3 vector, Vector3 dir, float jitter)
        {
            // Shifts the point along dir by a uniform factor in ± jitter, scaled by the length of
            // dir.
            vector += dir * Random.Range(-jitter, jitter);

            return vector;
        }

        void Update()
        {
            if (origin != null)
            {
                // 시작 위치를 리셋시킴
                Vector3 position = origin.position;
                pos_list[0] = position;
                lr.SetPosition(0, position);
            }

            // 최초 정보와 이전 요소 간의 거리를 구한다
            Vector3 gap = tr.position - last_pos;

            // 움직였으면
            // primitive의 갯수를 늘여준다.
            if (gap.magnitude >= min_distance && pos_index < max_pos_count)
            {
                // A new point is added only when the object has moved far enough and capacity
                // remains.
                last_pos = tr.position;
                pos_list[pos_index] = last_pos;
                if (jitter_interval > 0)
                {
                    cur_pos_list[pos_index] = last_pos;
                    target_pos_list[pos_index] = last_pos;
                    // The point that was newest now becomes interior, so its target is reset to
                    // its recorded position until the next jitter tick.
                    if (pos_index >= 2)
                    {
                        target_pos_list[pos_index - 1] = pos_list[pos_index - 1];
                    }
                }

                lr.SetVertexCount(pos_index + 1);
                lr.SetPosition(pos_index, last_pos);

                pos_index += 1;
            }

            // Jitter을 처리
            if (jitter_interval <= 0)
            {
                // Skips vertex 0 and the newest vertex; for example, with 5 points only vertices 1
                // to 3 jitter.
                for (int i = 1; i < pos_index - 1; ++i)
                {
                    lr.SetPosition(i, AddVectorJitter(pos_list[i], jitter));
                }
            }
            else
            {
                // pos_index으로 사용한 index를 전부 사용한다
                if (Time.time >= next_jitter_time)
                {
                    // New targets are chosen only once per interval; between ticks, points keep
                    // moving toward the old targets.
                    next_jitter_time = Time.time + jitter_interval;
                    for (int i = 1; i < pos_index - 1; ++i)
                    {
                        target_pos_list[i] = AddVectorJitter(pos_list[i], jitter);
                    }
                }

                // MoveTowards limits each step to this distance, so points glide at jitter_speed
                // and stop on reaching their target.
                float move_distance = jitter_speed * Time.deltaTime;

                for (int i = 1; i < pos_index - 1; ++i)
                {
                    cur_pos_list[i] = Vector3.MoveTowards(cur_pos_list[i], target_pos_list[i], move_distance);
                    lr.SetPosition(i, cur_pos_list[i]);
                }
            }
        }
    }
}
