using UnityEngine;

namespace TelteLor.UI
{
    /*
     * UI의 기본 추상 클래스
     */
    public abstract class BaseControl : MonoBehaviour
    {
        // 인풋 처리 레이어를 설정한다
        public abstract void SetInputLayer(int layer);

        // 컨트롤 활성화
        public abstract void EnableControl(bool b);
        
        // 자식 컨트롤들의 SetInputLayer를 전부 호출하는 함수
        public static void SetInputLayer(Transform t, int layer)
        {
            // Passing true also reaches controls on inactive children, so hidden panels receive
            // the layer too.
            BaseControl[] controls = t.GetComponentsInChildren<BaseControl>(true);

            foreach (BaseControl c in controls)
            {
                c.SetInputLayer(layer);
            }
        }

        // 자식 컨트롤들의 EnableControl을 전부 호출하는 함수
        public static void EnableControl(Transform t, bool enable)
        {
            // Includes inactive children, the same as SetInputLayer.
            BaseControl[] controls = t.GetComponentsInChildren<BaseControl>(true);

            foreach (BaseControl c in controls)
            {
                c.EnableControl(enable);
            }
        }
    }
}
