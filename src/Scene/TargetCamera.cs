using UnityEngine;

namespace TelteLor.Scene
{
    /// <summary>
    /// Also runs in the editor, so the camera follows its targets while the scene is edited.
    /// </summary>
    [ExecuteInEditMode]
    // 카메라를 타겟에게 향하게 해주는 컴포넌트다
    public class TargetCamera : MonoBehaviour
    {
        public Transform camera_pos;            // 카메라의 위치 타겟
        public Transform camera_target;         // 카메라가 바라보는 방향
        private Transform tr;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        void LateUpdate()
        {
            if (camera_pos == null || camera_target == null)
                return;

            // 타겟의 방향을 구하고
            Vector3 dir = camera_target.position - camera_pos.position;
            // If the two points are the same, dir is zero and LookRotation gives the identity
            // rotation.
            Quaternion look_rot = Quaternion.LookRotation(dir);

            if (tr == null)
                tr = transform;

            // Runs in LateUpdate so both points have already been moved for this frame.
            tr.position = camera_pos.position;
            tr.rotation = look_rot;
        }
    }
}
