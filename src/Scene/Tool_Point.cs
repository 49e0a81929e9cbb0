/*
 * Marks an axis-aligned box at the object's position plus center, with half-size extent. Gizmos
 * draw the box, a short red line along the object's forward axis, and an optional line to path_to.
 * At runtime, Clamp and GetRandomPos use the same box, read through the Transform cached in Start,
 * so they are meant to be called after Start.
 */
using UnityEngine;

namespace TelteLor.Scene
{
    // 툴용도의 포인트다
    public class Tool_Point : MonoBehaviour
    {
        public Color color = Color.green;
        /// <summary>
        /// Half-sizes: the drawn cube is extent * 2, and positions range over center ± extent.
        /// </summary>
        public Vector3 extent = new Vector3(0.5f, 0.5f, 0.5f);
        public Vector3 center = Vector3.zero;
        public int param;

        public Tool_Point path_to;
        public Color path_color = Color.blue;
        public Tool_Point path_from;

        private Transform tr;

        void Start()
        {
            tr = this.transform;
        }

        void OnDrawGizmosSelected()
        {
            Gizmos.color = color;
            Gizmos.DrawWireCube(this.transform.position + center, extent * 2);
            Gizmos.color = Color.red;
            // The red line shows facing: 0.5 units along the object's rotated forward axis from
            // the box center.
            Gizmos.DrawLine(this.transform.position + center, this.transform.position + center + this.transform.rotation * Vector3.forward * 0.5f);

            if (path_to != null)
            {
                Gizmos.color = path_color;
                // Runs from the pivot, not from the offset center.
                Gizmos.DrawLine(this.transform.position, path_to.transform.position);
            }
        }

        void OnDrawGizmos()
        {
            Gizmos.color = color;
            Gizmos.DrawWireCube(this.transform.position + center, extent * 2);
            Gizmos.color = Color.red;
            Gizmos.DrawLine(this.transform.position + center, this.transform.position + center + this.transform.rotation * Vector3.forward * 0.5f);

            if (path_to != null)
            {
                Gizmos.color = path_color;
                Gizmos.DrawLine(this.transform.position, path_to.transform.position);
            }
        }

        // Update is called once per frame
        void Update()
        {

        }

        // 영역을 클리핑한다
        public Vector3 Clamp(Vector3 pos)
        {
            return Clamp(pos, Vector3.zero);
        }

        public Vector3 Clamp(Vector3 pos, Vector3 margin)
        {
            // The object's rotation and scale are ignored; the box is always world-axis-aligned.
            Vector3 min_pos = tr.position + center - extent;
            Vector3 max_pos = tr.position + center + extent;

            // The margin shrinks the box on every side. For example, extent.x 0.5 with margin.x
            // 0.1 limits x to center ± 0.4.
            if (margin != Vector3.zero)
            {
                min_pos += margin;
                max_pos -= margin;
            }

            Vector3 ret;
            ret.x = Mathf.Clamp(pos.x, min_pos.x, max_pos.x);
            ret.y = Mathf.Clamp(pos.y, min_pos.y, max_pos.y);
            ret.z = Mathf.Clamp(pos.z, min_pos.z, max_pos.z);

            return ret;
        }


        // 영역내에서 랜덤한 위치를 뽑아낸다
        public Vector3 GetRandomPos()
        {
            // Each axis is drawn on its own, uniform within ± extent.
            return tr.position + center + new Vector3(
                Random.Range(-extent.x, extent.x),
                Random.Range(-extent.y, extent.y),
                Random.Range(-extent.z, extent.z)
                );
        }
    }
}
