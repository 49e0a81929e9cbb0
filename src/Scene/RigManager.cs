/*
 * Manages swappable equipment parts on a rigged character. Each named slot holds a default part
 * (def) and the part now shown (cur). Awake indexes every descendant Transform by name and sets
 * each slot to its default. Attach fills each slot a part lists, hiding a default or destroying an
 * earlier attached part, then parents the part under a named child and rebinds skinned-mesh bones
 * by name. Detach restores defaults. ReactiveParts runs on the first Update after each enable and
 * hides any default whose slot holds something else. OnDestroy destroys attached parts but leaves
 * defaults alone.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor.DataFile;

namespace TelteLor.Scene
{
    // 적을 만들 때, 장비를 다르게 붙이고 싶을 때 사용한다
    public class RigManager : MonoBehaviour
    {
        /// <summary>
        /// One equipment slot. def is the part the rig starts with and may be null; cur is what
        /// fills the slot now, and cur == def means nothing is attached.
        /// </summary>
        [System.Serializable]
        public class PartSlot
        {
            /// <summary>
            /// Matched by FindSlot against the names listed in RigData.slots.
            /// </summary>
            public string name;
            public RigData def;
            [HideInInspector]
            public RigData cur;
        }

        /// <summary>
        /// Slot lookup scans this array in order, so with duplicate names only the first slot is
        /// ever found.
        /// </summary>
        public PartSlot[] PartSlots;                // 몸체의 슬롯과 기본 데이터 정보
        [HideInInspector]
        public Transform[] ChildNodes;              // 자식 노드들
        /// <summary>
        /// Maps descendant names to Transforms. When names repeat, the first Transform returned by
        /// GetComponentsInChildren is kept and later ones are skipped.
        /// </summary>
        [HideInInspector]
        public Dictionary<string, Transform> ChildNodeMap;      // 자식 노드들과 이름으로 쉽게 찾기

        /// <summary>
        /// Set by OnEnable and cleared by the next Update, so the default-hiding pass runs one
        /// frame after enabling rather than inside OnEnable.
        /// </summary>
        private bool reactive_parts;                // 파츠들 갱신용

        void Start()
        {

        }

        void Awake()
        {
            // 모든 Child를 찾아준다
            ChildNodes = this.gameObject.GetComponentsInChildren<Transform>(true);
            // Built only here, so FindChild, Attach and everything that binds parts need Awake to
            // have run.
            ChildNodeMap = new Dictionary<string, Transform>();
            foreach (Transform t in ChildNodes)
            {
                // The rig's own root is left out, so a part target or bone naming the root object
                // is not found.
                if (t == this.transform)
                    continue;

                if (ChildNodeMap.ContainsKey(t.name))
                    continue;

                ChildNodeMap.Add(t.name, t);
            }

            // 슬롯 기본값 세팅
            foreach (PartSlot s in PartSlots)
            {
                // Starting every slot on its default makes cur != def the test for "something else
                // is in this slot".
                s.cur = s.def;
            }

            reactive_parts = false;
        }

        void Update()
        {
            if (reactive_parts)
            {
                ReactiveParts();
                reactive_parts = false;
            }
        }

        void OnDestroy()
        {
            // 교체한 파츠가 있으면 삭제한다
            foreach (PartSlot s in PartSlots)
            {
                if (s.cur != null)
                {
                    if (s.cur != s.def)
                    {
                        GameObject.Destroy(s.cur.gameObject);
                        s.cur = null;
                    }
                }
            }
        }

        // 파츠들을 갱신한다
        public void ReactiveParts()
        {
            foreach (PartSlot s in PartSlots)
            {
                // Any slot whose cur differs from def has its default hidden, including defaults
                // that Attach already hid.
                if (s.def != s.cur)
                {
                    if (s.def != null)
                    {
                        s.def.gameObject.SetActive(false);
                    }
                }
            }
        }

        void OnEnable()
        {
            reactive_parts = true;
        }

        // 파츠를 붙인다
        public void Attach(RigData data)
        {
            // 슬롯을 채워준다
            foreach (string s in data.slots)
            {
                // Each listed slot name is resolved. Unknown names are logged and skipped, and the
                // remaining slots are still filled.
                PartSlot slot = FindSlot(s);
                if (slot == null)
                {
                    Debug.LogError("can't find slot : " + s);
                    continue;
                }

                // One part can fill several slots; for example, slots {"Body","Legs"} set both
                // slots' cur to the same data.
                OccupySlot(slot, data);
            }

            // Runs once per part, whether or not any slot name matched.
            AttachGameObject(data);
        }

        // 파츠를 탈거한다
        public void Detach(string slot_name)
        {
            // 슬롯 찾아서
            PartSlot slot = FindSlot(slot_name);
            if (slot == null)
            {
                Debug.LogError("can't find slot : " + slot_name);
                return;
            }

            // 슬롯에서 탈거한다
            UnoccupySlot(slot);
        }

        // 파츠를 탈거한다
        public void Detach(RigData data)
        {
            foreach (string s in data.slots)
            {
                // Each slot the part lists goes back to its default, which destroys the part's
                // GameObject through UnoccupySlot while the part still fills that slot.
                Detach(s);
            }
        }

        // 차일드 노드 찾기
        public Transform FindChild(string name)
        {
            Transform ret;
            // Unknown names return null rather than throwing.
            if (!ChildNodeMap.TryGetValue(name, out ret))
            {
                return null;
            }

            return ret;
        }

        // 이름으로 슬롯을 찾는다
        private PartSlot FindSlot(string name)
        {
            foreach (PartSlot s in PartSlots)
            {
                if (s.name == name)
                {
                    return s;
                }
            }

            return null;
        }

        // 슬롯 액티브 처리
        public void SetActiveSlot(string name, bool active)
        {
            // Unknown slot names and empty slots are ignored without logging.
            PartSlot s = FindSlot(name);
            if (s != null)
            {
                if (s.cur != null)
                {
                    s.cur.gameObject.SetActive(active);
                }
            }
        }

        /* 슬롯상태를 조절한다 */
        // 슬롯에 채운다
        private void OccupySlot(PartSlot slot, RigData data)
        {
            if (slot.cur != null)
            {
                // 채울려는 대상이 원본 슬롯이면 비활성화 한다.
                if (slot.cur != slot.def)
                {
                    // An attached part that gets replaced is destroyed, so a part given to Attach
                    // is owned by the slot from then on.
                    GameObject.Destroy(slot.cur.gameObject);
                    slot.cur = null;
                }
                else if( slot.cur == slot.def)
                {
                    // The default is only hidden, not destroyed, so UnoccupySlot can show it
                    // again.
                    slot.cur.gameObject.SetActive(false);
                }
            }

            slot.cur = data;
        }

        // 슬롯을 비워준다
        private void UnoccupySlot(PartSlot slot)
        {
            if (slot.cur != null)
            {
                if (slot.cur != slot.def)
                {
                    GameObject.Destroy(slot.cur.gameObject);
                    slot.cur = null;
                }
            }

            // The default is shown again even if OccupySlot or ReactiveParts hid it. Without a
            // default, the slot ends empty.
            if (slot.def != null)
            {
                slot.def.gameObject.SetActive(true);
                slot.cur = slot.def;
            }
            else
            {
                slot.cur = null;
            }
        }

        // 붙여준다
        private void AttachGameObject(RigData data)
        {
            // If the target is missing, the part still fills its slots but is neither parented nor
            // positioned.
            Transform target = FindChild(data.target);
            if (target == null)
            {
                Debug.LogError("can't find target" + data.target);
                return;
            }

            // Setting parent keeps the world pose. The local pose is replaced at the end of this
            // method.
            data.transform.parent = target;

            Renderer r = data.GetComponent<Renderer>();
            SkinnedMeshRenderer sr = data.GetComponent<SkinnedMeshRenderer>();

            if (r != null)
            {
                // 라이트 프로브
                if (r.useLightProbes)
                {
                    // FindChild returns null for an unknown anchor name.
                    r.lightProbeAnchor = FindChild(data.lightProbeAnchor);
                }
            }

            if (sr != null)
            {
                // Returning here also skips the local position, rotation and scale assignment at
                // the end.
                if (data.bones == null)
                {
                    Debug.LogError("skinned mesh renderer need bone data !!");
                    return;
                }

                // Replaces the mesh's bounds with a fixed box 50 units on a side, extending 25 in
                // each direction from the local origin.
                sr.localBounds = new Bounds(Vector3.zero, new Vector3(50, 50, 50));

                // Bones are resolved by name in the rig's own hierarchy and keep data.bones order,
                // which is the index order the skinned mesh's weights refer to.
                Transform[] bones = new Transform[data.bones.Length];
                for (int i = 0; i < data.bones.Length; ++i)
                {
                    Transform bone = FindChild(data.bones[i]);
                    if (bone == null)
                    {
                        Debug.LogError("can't find bone : " + data.bones[i]);
                    }

                    // A bone that is not found is logged and left as null in the array.
                    bones[i] = bone;
                }

                sr.bones = bones;
            }

            // Applied after parenting, so these values are relative to the target Transform.
            data.transform.localPosition = data.local_position;
            data.transform.localRotation = data.local_rot;
            data.transform.localScale = data.local_scale;
        }
    }
}
