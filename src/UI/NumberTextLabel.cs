/*
 * Counts a label's number from its current value toward a target value, drawing it with thousands
 * separators each frame until the two match. Lock pauses the count and Unlock resumes it. SetValue
 * sets both the target and a speed based on the remaining distance.
 */
using UnityEngine;

namespace TelteLor.UI
{
    [RequireComponent(typeof(TextLabel))]
    public class NumberTextLabel : MonoBehaviour
    {
        /// <summary>
        /// Both start at -1, so they are equal and nothing animates until a value is set.
        /// </summary>
        long cur_value = -1L;
        long target_value = -1L;
        TextLabel ds_text;
        long ani_speed;
        bool locked;

        public void Lock()
        {
            locked = true;
        }

        public void Unlock()
        {
            locked = false;
        }

        void Awake()
        {
            ds_text = GetComponent<TextLabel>();
            locked = false;
        }

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if (!locked
                && target_value != cur_value
                )
            {
                //변화 시킨다.

                long change = (long)(ani_speed * Time.deltaTime);
                // The speed is in units per second, so the step is speed times deltaTime,
                // truncated. If that truncates to 0, one unit in the speed's direction keeps the
                // count moving.
                if (change == 0)
                {
                    if (ani_speed < 0)
                    {
                        change = -1;
                    }
                    else
                    {
                        change = 1;
                    }
                }

                cur_value += change;

                // Clamping makes an overshoot land exactly on the target. From 95 toward 100 with
                // a step of 8, the value becomes 103 and is clamped to 100.
                if (change > 0)
                {
                    if (cur_value > target_value)
                    {
                        cur_value = target_value;
                    }
                }
                else if (change < 0)
                {
                    if (cur_value < target_value)
                    {
                        cur_value = target_value;
                    }
                }

                ds_text.SetText(cur_value.ToString("N0"));


            }
        }

        /// <summary>
        /// The speed is three times the distance, so any change takes about a third of a second.
        /// From 100 to 400 the speed is 900 per second.
        /// </summary>
        public void SetValue(long v)
        {
            target_value = v;

            //현재 상태에따라 다르게 한다.

            ani_speed = (target_value - cur_value) * 3L;
        }

        /// <summary>
        /// The distance is multiplied by speed_multi, so the run lasts about 1/speed_multi seconds.
        /// </summary>
        public void SetValue(long v, long speed_multi)
        {
            target_value = v;

            //현재 상태에따라 다르게 한다.

            ani_speed = (target_value - cur_value) * speed_multi;
        }

        public void SetValueNow(long v)
        {
            cur_value = target_value = v;

            // The label is fetched again here, so this call does not rely on Awake having run
            // first.
            ds_text = GetComponent<TextLabel>();
            ds_text.SetText(cur_value.ToString("N0"));
        }

        /// <summary>
        /// Shows s at once, then animates from s to t.
        /// </summary>
        public void SetValue_StartEnd(long s, long t)
        {
            SetValueNow(s);
            SetValue(t);
        }

        public bool IsAniEnd()
        {
            // This is also true before any value is set, since both fields start at -1.
            return target_value == cur_value;
        }


        public long GetCurValue()
        {
            return cur_value;
        }
    }
}
