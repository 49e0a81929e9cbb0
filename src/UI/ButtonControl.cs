/*
 * Turns touches on a collider into button presses. Each Update first releases the press if the
 * global input layer differs from input_layer (unless input_layer is -1) or the button is
 * disabled. A touch-down inside the collider, and inside the clipper when check_clipper is set,
 * marks the button down, shrinks scale_pivot to 95% and sends the down callback. With down_click,
 * the click callback fires at once; otherwise it fires on a touch-up inside the collider if the
 * button has not moved or the touch travelled less than a sixth of the screen height. Callbacks go
 * out through SendMessage with this button as the argument.
 */
using UnityEngine;

namespace TelteLor.UI
{
    public class ButtonControl : BaseControl
    {
        public bool btn_enable = true;
        public Collider col;                    // 버튼 충돌체
        public Transform scale_pivot;           // 버튼 피봇
        /// <summary>
        /// -1 makes the button respond on every input layer.
        /// </summary>
        public int input_layer;                 // 인풋 처리 기준
        public bool down_click;                 // 터치와 업 두 단계로 처리한다
        public bool check_clipper = true;       // 자르개를 체크한다

        public AudioClip button_sound;          // 클릭시 나는 효과음

        private bool down;
        /// <summary>
        /// Keeps its own copy through Set, because the shared static touch is overwritten by every
        /// later input query.
        /// </summary>
        TouchData down_touch = new TouchData();         // 눌렀을때 터치 정보
        private Vector3 down_tr_pos;                    // 컨트롤의 최초 위치
        public bool IsDown { get { return down; } }

        // 콜백 처리
        private GameObject callback_object;
        private string callback_method;

        private GameObject down_callback_object;
        private string down_callback_method;

        private GameObject up_callback_object;
        private string up_callback_method;

        private Vector3 pivot_scale_or;

        /// <summary>
        /// Shared by all buttons as scratch output for the input queries; their contents are not
        /// carried between frames.
        /// </summary>
        private static RaycastHit hit = new RaycastHit();
        private static TouchData touch = new TouchData();

        // Use this for initialization
        virtual public void Start()
        {
            
        }

        virtual public void Awake()
        {
            down = false;
            // scale_pivot must be assigned before Awake; the scale recorded here is the rest scale
            // that OnUp restores.
            pivot_scale_or = scale_pivot.localScale;
        }

        virtual public void Show(bool show)
        {
            gameObject.SetActive(show);
        }

        public void SetCallback(GameObject co, string cm)
        {
            callback_object = co;
            callback_method = cm;
        }

        public void SetDownCallback(GameObject co, string cm)
        {
            down_callback_object = co;
            down_callback_method = cm;
        }

        public void SetUpCallback(GameObject co, string cm)
        {
            up_callback_object = co;
            up_callback_method = cm;
        }

        // Update is called once per frame
        virtual public void Update()
        {
            // When another layer is active, a held press is released, so OnUp and the up callback
            // still fire.
            if (input_layer != -1)
            {
                if (InputModule.layer != input_layer)
                {
                    if (down)
                    {
                        down = false;
                        OnUp();
                    }
                    return;
                }
            }

            if (btn_enable == false)
            {
                if (down == true)
                {
                    down = false;
                    OnUp();
                }
                return;
            }

            if (InputModule.SingleTouchDown(ref touch))
            {
                // if pos is inside of collider
                if (InputModule.HitCollider(col, touch.pos, ref hit))
                {
                    if (!check_clipper || (check_clipper && Clipper.IsTouchInside(transform, touch)))
                    {
                        down = true;
                        down_touch.Set(touch);
                        down_tr_pos = transform.position;
                        OnDown();

                        // 인풋 다운으로 판단하면 곧바로 처리한다
                        if (down_click)
                        {
                            if (callback_object != null)
                            {
                                // In this mode the click skips the button sound and OnClicked.
                                callback_object.SendMessage(callback_method, this);
                            }
                        }
                    }
                }
            }

            if (InputModule.SingleTouchUp(ref touch))
            {
                if (!down_click)
                {
                    // if pos is inside of collider
                    // then call callback_object.calback_method or callback_target.SendMessage(callback_method
                    if (down)
                    {
                        if (InputModule.HitCollider(col, touch.pos, ref hit))
                        {
                            if (!check_clipper || (check_clipper && Clipper.IsTouchInside(transform, touch)))
                            {
                                // 이동량이 적으면 OK !
                                // 화면의 1/6 정도 이동을 허용한다
                                Vector2 diff = touch.pos - down_touch.pos;
                                // If the button has not moved since the press, any release inside
                                // the collider counts. Otherwise the drag must be short; for
                                // example, on a 1080-pixel-high screen it must be under 180
                                // pixels.
                                if (transform.position == down_tr_pos || diff.magnitude < Screen.height / 6.0f)
                                {
                                    if (button_sound != null)
                                    {
                                        // A per-button clip takes priority; otherwise the shared
                                        // default touch sound plays.
                                        Audio.SoundEffectModule.Play(button_sound, 0);
                                    }
                                    else
                                    {
                                        Audio.SoundEffectModule.PlayDefaultButtonTouch();
                                    }
                                    if (callback_object != null)
                                    {
                                        callback_object.SendMessage(callback_method, this);
                                    }

                                    OnClicked();
                                }
                            }
                        }
                    }
                }

                // The press is released on any touch-up, even one outside the collider.
                if (down)
                {
                    down = false;
                    OnUp();
                }
            }
        }

        virtual public void OnDown()
        {
            if (scale_pivot != null)
                scale_pivot.localScale = pivot_scale_or * 0.95f;

            if (down_callback_object != null)
            {
                down_callback_object.SendMessage(down_callback_method, this);
            }
        }

        virtual public void OnUp()
        {
            if (scale_pivot != null)
                scale_pivot.localScale = pivot_scale_or;

            if (up_callback_object != null)
            {
                up_callback_object.SendMessage(up_callback_method, this);
            }
        }

        virtual public void OnClicked()
        {

        }

        // 강제클릭. 콜백 처리!
        virtual public void ForceClick()
        {
            // Skips the sound, OnClicked, and the layer, collider and clipper checks. It needs
            // only a callback target, a method name and an enabled button.
            if (callback_object != null)
            {
                if (!string.IsNullOrEmpty(callback_method) && btn_enable)
                {
                    callback_object.SendMessage(callback_method, this);
                }
            }
        }

        public override void SetInputLayer(int layer)
        {
            // Only stored here; it takes effect on the next Update.
            input_layer = layer;
        }

        public override void EnableControl(bool b)
        {
            // Disabling takes effect on the next Update, which releases any held press.
            btn_enable = b;
        }
    }
}
