/*
 * Implements a drop-down list. btn_drop opens drop_board_pivot and raises the global input layer
 * by one. While the board is shown and that layer is current, the next touch-up picks the item
 * whose collider it hits and closes the board; if the index changed, it updates label_cur_selected
 * and sends OnComboSelChange to the callback target. SetItems rebuilds item labels from pooled
 * copies of labelItemTemplate and chains their anchors so each sits under the previous one.
 * Revision counters let callers detect changes, and labels are re-translated whenever the current
 * language changes.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TelteLor.UI
{
    public class ComboControl : BaseControl
    {
        public ButtonControl btn_drop;
        /// <summary>
        /// Its target_labels is set to the same array as items, and selection, hit testing and
        /// SetSel read it there.
        /// </summary>
        public FrameBoard_ResizeByMultipleTextLabel dropboard;
        public Transform drop_board_pivot;
        public TextLabel labelItemTemplate;
        public float item_height;

        #region SelectedItem Info
        public TextLabel label_cur_selected;
        #endregion

        /// <summary>
        /// Array order is display order; the selection key is each entry's index, not its position
        /// here.
        /// </summary>
        private FrameBoard_ResizeByMultipleTextLabel.TargetLabelInfo[] items;
        private MultiLangType cur_language_type;   // 현재 적용된 언어

        /// <summary>
        /// Mirrors the drop button's layer, so the open board is on input_layer + 1.
        /// </summary>
        public int input_layer { get { return btn_drop.input_layer; } }
        public float mergin_x { get { return dropboard.margin_x; } }
        public float mergin_y { get { return dropboard.margin_y; } }

        /// <summary>
        /// Starts at -1, so the first SetItems makes it 0.
        /// </summary>
        private int data_revision = -1;                 // 데이터 리스트에 대한 리비전
        /// <summary>
        /// Increased only when the user picks a different item, not by SetSel.
        /// </summary>
        private int select_revision = -1;                 // 콤보 선택에 대한 리비전

        private static RaycastHit hit = new RaycastHit();
        private static TouchData touch = new TouchData();

        public bool btn_enable 
        { 
            get { return btn_drop.btn_enable; }
            set
            {
                btn_drop.btn_enable = value;
            }
        }

        public bool IsOpen
        {
            get
            {
                if (drop_board_pivot.gameObject.activeSelf)
                {
                    // Reports closed if another layer was pushed above the board's layer, so
                    // Update then ignores touches for it.
                    return InputModule.layer == input_layer + 1;
                }
                else
                {
                    return false;
                }
            }
        }

        public int DataRevision
        {
            get { return data_revision; }
        }

        public int SeletRevision
        {
            get { return select_revision; }
        }

        /// <summary>
        /// -1 until SetSel succeeds or an item is picked.
        /// </summary>
        private int _selectedIndex = -1;                // 선택된 인덱스
        public int CurrentSelectedIndex
        {
            get { return _selectedIndex; }
        }

        // 콜백 타겟
        private GameObject callback_target;             // OnComboSelChange 콜백함수가 있는 오브젝트

        public void SetCallBack(GameObject obj)
        {
            callback_target = obj;
        }

        [System.Serializable]
        public class ItemDesc
        {
            /// <summary>
            /// When set, title is a key that is looked up in MultiLangTable on every GetTitle call.
            /// </summary>
            public bool use_multilanguage;
            public int index;
            public string title;

            public string GetTitle()
            {
                if (use_multilanguage)
                {
                    return MultiLangTable.GetString(title);
                }
                else
                    return title;
            }
        }

        FrameBoard_ResizeByMultipleTextLabel.TargetLabelInfo MakeNewItem(ItemDesc desc)
        {
            FrameBoard_ResizeByMultipleTextLabel.TargetLabelInfo ret = new FrameBoard_ResizeByMultipleTextLabel.TargetLabelInfo();

            // Awake keeps the template inactive; the spawned label is activated here.
            GameObject go = TelteLor.Scene.Pool.Spawn(labelItemTemplate.transform).gameObject;
            go.gameObject.SetActive(true);
            TelteLor.Scene.ChildAttachData.AttachToParent(drop_board_pivot.transform, go);
            ret.target_label = go.GetComponent<TextLabel>();
            ret.item_col = go.GetComponent<Collider>();
            ret.index = desc.index;
            // The text is set once at creation; UpdateMultiLanguage handles later language
            // changes.
            ret.target_label.SetText(desc.GetTitle());
            ret.desc = desc;

            return ret;
        }

        void ReleaseInfo(FrameBoard_ResizeByMultipleTextLabel.TargetLabelInfo releaseInfo)
        {
            // Only the label goes back to the pool; its TextLabel_Anchor stays on it and is reset
            // by RearangeItems on reuse.
            TelteLor.Scene.Pool.Despawn(releaseInfo.target_label.transform);
        }

        void RemoveAllItems()
        {
            // release current items
            if (items != null)
            {
                foreach (FrameBoard_ResizeByMultipleTextLabel.TargetLabelInfo item in items)
                {
                    ReleaseInfo(item);
                }

                // Clearing both arrays keeps Update and SetSel from reaching despawned labels.
                items = null;
                dropboard.target_labels = items;
            }
        }

        // 정리한다
        void RearangeItems()
        {
            if (items == null)
                return;

            float begin_x = mergin_x;
            float begin_y = mergin_y + item_height * 0.5f;
            if (items != null)
            {
                if (items.Length > 0)
                {
                    // The first item has no anchor target, so it stays where AttachToParent puts
                    // it inside the board.
                    TextLabel_Anchor anchor = items[0].target_label.gameObject.GetComponent<TextLabel_Anchor>();
                    if (anchor == null)
                    {
                        anchor = items[0].target_label.gameObject.AddComponent<TextLabel_Anchor>();
                    }
                    // A pooled label that was a later item still has a target, which is cleared here.
                    anchor.target = null;

                    TelteLor.Scene.ChildAttachData.AttachToParent(drop_board_pivot.transform, items[0].target_label.gameObject);
                    // Builds a chain: each item is left-aligned under the bottom of the item
                    // before it. With three items, item 1 follows item 0 and item 2 follows item
                    // 1.
                    for (int i = 1; i < items.Length; ++i)
                    {
                        anchor = items[i].target_label.gameObject.GetComponent<TextLabel_Anchor>();
                        if (anchor == null)
                        {
                            anchor = items[i].target_label.gameObject.AddComponent<TextLabel_Anchor>();
                        }
                        anchor.align_h = TextLabel_Anchor.HAlign.Left;
                        anchor.offset_h = 0;
                        anchor.align_v = TextLabel_Anchor.VAlign.Bottom;
                        // Items are spaced by mergin_y. This is set on every pass, because a pooled
                        // label may have been the first item.
                        anchor.offset_v = -mergin_y;

                        anchor.target = items[i - 1].target_label;
                    }
                }
            }
        }

        // 다국어 업데이트
        void UpdateMultiLanguage()
        {
            // Re-translates every item label before the selected text is copied from them.
            foreach (var item in items)
            {
                item.UpdateMultiLanguage();
            }

            // 셀렉트 라벨을 갱신한다
            foreach (var item in dropboard.target_labels)
            {
                // Copies the new text of the selected item; if no item has the selected index, the
                // label keeps its old text.
                if (item.index == _selectedIndex)
                {
                    label_cur_selected.SetText(item.target_label.text);
                    break;
                }
            }

            // Recording the language stops Update from calling this every frame.
            cur_language_type = MultiLangTable.GetCurLanguage();
        }

        /// <summary>
        /// Does not reset _selectedIndex, so a previous selection stays until SetSel or a pick, and
        /// its label keeps the old text.
        /// </summary>
        public void SetItems(ItemDesc[] newItems)
        {
            // remove all old infos 
            RemoveAllItems();

            // add new items
            List<FrameBoard_ResizeByMultipleTextLabel.TargetLabelInfo> newItemInfos = new List<FrameBoard_ResizeByMultipleTextLabel.TargetLabelInfo>();

            // newItems must not be null; an empty array gives an empty board with a zero-length
            // items array.
            foreach (ItemDesc desc in newItems)
            {
                FrameBoard_ResizeByMultipleTextLabel.TargetLabelInfo info = MakeNewItem(desc);
                newItemInfos.Add(info);
            }

            // set items and setting values
            items = newItemInfos.ToArray();

            RearangeItems();
            // Anchors are set before the board receives the array.
            dropboard.target_labels = items;

            data_revision++;
            cur_language_type = MultiLangTable.GetCurLanguage();
            UpdateDataBoards();
        }

        public bool SetSel(int index)
        {
            // 인덱스별로 초기화 해줌
            foreach (FrameBoard_ResizeByMultipleTextLabel.TargetLabelInfo itemInfo in dropboard.target_labels)
            {
                // Matches ItemDesc.index. If no item has it, this returns false and the selection
                // stays unchanged. No callback is sent and no revision is bumped.
                if (itemInfo.index == index)
                {
                    {
                        _selectedIndex = index;
                        label_cur_selected.SetText(itemInfo.target_label.text);
                        return true;
                    }
                }
            }

            return false;
        }

        public void SetText(string text)
        {
            // Changes only the shown text, not _selectedIndex.
            label_cur_selected.SetText(text);
        }

        public override void SetInputLayer(int layer)
        {
            // IsOpen and the board's layer follow the drop button's layer.
            btn_drop.SetInputLayer(layer);
        }

        public override void EnableControl(bool b)
        {
            btn_drop.btn_enable = b;

            // 만약 꺼지는 상황이면 강제로 선택창을 끕니다
            if (b == false)
            {
                // Closing the board here also lowers the input layer that opening raised.
                if (drop_board_pivot.gameObject.activeSelf)
                {
                    HideSelectBoard();
                }
            }
        }

        void Awake()
        {
            // The button reaches OnOpenSelectBoard by name through SendMessage.
            btn_drop.SetCallback(this.gameObject, "OnOpenSelectBoard");
            drop_board_pivot.gameObject.SetActive(false);
            labelItemTemplate.gameObject.SetActive(false);
        }


        void UpdateDataBoards()
        {
        }

        // Update is called once per frame
        void Update()
        {
            // 만약 보더가 켜져잇을경우는 열려있는 상태이다.
            if (IsOpen)
            {
                // 닫는처리 그러나 선택한 옵션이 있으면 그것에 대한 처리

                // 터치를 뗀 위치의 아이템을 찾는다
                if (InputModule.SingleTouchUp(ref touch))
                {
                    // The first item in list order whose collider is hit wins.
                    FrameBoard_ResizeByMultipleTextLabel.TargetLabelInfo info = null;
                    foreach (var item in dropboard.target_labels)
                    {
                        if (item.item_col != null)
                        {
                            if (InputModule.HitCollider(item.item_col, touch.pos, ref hit))
                            {
                                info = item;
                                break;
                            }
                        }
                    }

                    // The board closes on any touch-up while open, even outside every item.
                    HideSelectBoard();

                    if (info != null)
                    {
                        // Picking the already selected item sends nothing and bumps no revision.
                        if (_selectedIndex != info.index)
                        {
                            _selectedIndex = info.index;
                            ++select_revision;
                            label_cur_selected.SetText(info.target_label.text);

                            if (callback_target != null)
                            {
                                // target 콜백함수에 , 콤보 인덱스를 통지한다.
                                callback_target.SendMessage("OnComboSelChange", _selectedIndex);
                            }
                        }
                    }
                }
            }

            // 만약 언어가 변경되었다면 언어를 다시 적용해준다
            if (MultiLangTable.GetCurLanguage() != cur_language_type)
            {
                UpdateMultiLanguage();
            }
        }

        // 선택창을 연다
        void OnOpenSelectBoard()
        {
            // Raising the layer makes btn_drop and other controls on the old layer release and
            // stop responding while the list is open.
            InputModule.LayerUp();
            drop_board_pivot.gameObject.SetActive(true);
        }

        // 선택창을 닫는다
        void HideSelectBoard()
        {
            // Called only while the board is shown, so each LayerDown pairs with the LayerUp in
            // OnOpenSelectBoard.
            InputModule.LayerDown();
            drop_board_pivot.gameObject.SetActive(false);
        }
    }
}
