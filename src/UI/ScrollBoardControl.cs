/*
 * Scrolls a vertical list of ScrollBoardItem objects by moving scroll_root along its local y axis
 * inside a Clipper window. RearrangeNow (or RemoveItem) stacks active items downward and derives
 * the scroll range, bounce limits and page size from their heights. Update then feeds touches
 * through ProcessInput, which drags the root, flings it on release and treats short taps as item
 * clicks, while _UpdateItemPos eases the root toward smooth_scroll_target each frame. A static
 * field lets several boards share one drag, so nested boards do not scroll together. Items must be
 * laid out once before input has any effect, because ProcessInput returns until scroll_col is set.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TelteLor.UI
{
	public class ScrollBoardControl : BaseControl {
		public Transform scroll_root = null;
		public Clipper clipper = null;
		
		/// <summary>
		/// Compared with InputModule.layer each frame; -1 accepts input on any layer, and any other
		/// value makes the board ignore touches while a different layer is active.
		/// </summary>
		public int input_layer = 0;
		/// <summary>
		/// When true, a touch that misses scroll_col itself (for example one landing on an item
		/// collider) may only start a drag if no board currently holds the shared capture.
		/// </summary>
		public bool check_layered_scroll = false;
		
		/// <summary>
		/// Items in top-to-bottom order; inactive ones keep their slot in the array but are skipped
		/// by the layout.
		/// </summary>
		protected ScrollBoardItem[] items = null;

		/// <summary>
		/// Set by MarkRearrange and consumed once in Update, so several changes in one frame cost a
		/// single layout.
		/// </summary>
		protected bool rearrange = false;

        protected bool init_scroll_pos_set = false;
		/// <summary>
		/// Local y of scroll_root at the first layout; it becomes scroll_start and is the position
		/// restored by PostBuildItemList and RemoveAllItems.
		/// </summary>
		protected float init_scroll_pos = 0f;

		protected Collider scroll_col = null;
		/// <summary>
		/// scroll_start..scroll_end is the range the root may rest in; the bounce values lie one
		/// page beyond each end and only bound a drag.
		/// </summary>
		protected float scroll_page_size = 0f;
		protected float scroll_start = 0f;
		protected float scroll_end = 0f;
		protected float scroll_start_bounce = 0;
		protected float scroll_end_bounce = 0;

		/// <summary>
		/// y delta of the last drag step in scroll_root space, scaled by 10 to build the fling
		/// target on release.
		/// </summary>
		protected float last_diff = 0f;
		/// <summary>
		/// Screen-space depth of scroll_root, needed to turn touch screen positions into world
		/// points on the board's plane.
		/// </summary>
		protected float scroll_depth = 0f;
		protected float scroll_length = 0f;
		protected bool smooth_scroll = false;
		protected float smooth_scroll_target = 0f;

		protected bool scroll_enable = false;
		protected bool always_scroll = false;  // 選項太少不需捲動，還是可以讓她有捲動的感覺

		// seletion
		protected Collider col_start = null;
		
		/// <summary>
		/// True while this board owns the current drag.
		/// </summary>
		protected bool scroll_down = false;
		protected ScrollBoardItem selected_item = null;
		/// <summary>
		/// When set, the next layout sets a smooth-scroll target that brings this item into view:
		/// its top at scroll_start when force_scroll_to_top is set, otherwise its bottom at the
		/// bottom of the page.
		/// </summary>
		protected ScrollBoardItem force_scroll_to_item = null;
        protected bool force_scroll_to_top = false;
		/// <summary>
		/// Overrides any other target so the layout glides to scroll_end.
		/// </summary>
		protected bool force_scroll_to_bottom = false;
        /// <summary>
        /// Adds one extra page to scroll_end, so the list can be scrolled a full page past the
        /// point where its last item reaches the bottom of the window.
        /// </summary>
        protected bool scroll_end_over = false;
		
		/// <summary>
		/// While true, Update skips touch handling but still advances any running smooth scroll.
		/// </summary>
		protected bool lock_touch = false;

		protected TouchData last_touch = new TouchData();
		protected TouchData first_touch = new TouchData();

        /// <summary>
        /// Reads the cached temp_scroll_pos, which holds the last y this class wrote to scroll_root
        /// through it, not scroll_root itself.
        /// </summary>
        protected float cur_scrollpos { get { return temp_scroll_pos.y; } }
		/// <summary>
		/// True once less than one page of scrolling remains; with scroll_end 10, page 4 and
		/// position 7 the gap 3 is below 4.
		/// </summary>
		public bool IsScrollEndPage()
		{			
			return scroll_end - cur_scrollpos < scroll_page_size;
		}	
	

		protected Transform tr;

		/// <summary>
		/// Caches the transform for the per-frame hasChanged check and applies the clipper to
		/// scroll_root's hierarchy when both are assigned.
		/// </summary>
		public virtual void Awake()
		{
			tr = transform;
			if (scroll_root != null)
			{
				if (clipper != null)
				{
					Clipper.Setup_R(scroll_root.gameObject, clipper);
				}
			}
		}
		
		public virtual void Start()
		{

		}

		/// <summary>
		/// Input runs before the deferred layout, so a rearrange requested during touch handling is
		/// applied in the same frame.
		/// </summary>
		public virtual void Update()
		{
			if (lock_touch)
			{
				_UpdateItemPos(0);
			}
			else
				ProcessInput();

			if (rearrange)
			{
				RearrangeNow();
				rearrange = false;
			}
			if (tr!=null)
			{
				if(tr.hasChanged == true)
				{
					// Moving the board changes its distance to the camera, so the depth used for
					// touch conversion is refreshed; clearing hasChanged makes this run again only
					// after the next move.
					scroll_depth = Camera.main.WorldToScreenPoint(scroll_root.position).z;	
					tr.hasChanged = false;
				}
			}
			
		}

		public void MarkRearrange() { rearrange = true; }

        public void SetForceScrollToTop(bool b) { force_scroll_to_top = b; }

		/// <summary>
		/// Draws scroll_start in yellow and scroll_end in magenta as short lines in the board's
		/// local space, to check the range in the editor.
		/// </summary>
		public void OnDrawGizmos()
		{
			Vector3 start_p0 = new Vector3(0, scroll_start, 0);
			Vector3 start_p1 = new Vector3(2.5f, scroll_start, 0);

			Vector3 end_p0 = new Vector3(0, scroll_end, 0);
			Vector3 end_p1 = new Vector3(2.5f, scroll_end, 0);

			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(transform.TransformPoint(start_p0), transform.TransformPoint(start_p1));

			Gizmos.color = Color.magenta;
			Gizmos.DrawLine(transform.TransformPoint(end_p0), transform.TransformPoint(end_p1));
		}

		/// <summary>
		/// Lays the remaining items out again without remove_item, starting from the first item's
		/// current y instead of 0, recomputes the same range values as RearrangeNow, then destroys
		/// the removed object and replaces the array.
		/// </summary>
		protected void RemoveItem(ScrollBoardItem remove_item)
		{
			if (items == null)
				return;

			if (items.Length == 0)
				return;

			List<ScrollBoardItem> item_list = new List<ScrollBoardItem>();

			float altitude = items[0].transform.localPosition.y;
			float altitude_target = items[0].transform.localPosition.y;

			foreach (ScrollBoardItem i in items)
			{
				if (i == remove_item)
					continue;

				item_list.Add(i);

				if (!i.gameObject.activeSelf)
					continue;

				Vector3 o = i.transform.localPosition;
				o.y = altitude;
				i.transform.localPosition = o;

				// This is the same scroll-to-item rule as in RearrangeNow.
				if (force_scroll_to_item == i)	// 如果要聚焦這啥item，那就卷軸移動
				{
                    if (force_scroll_to_top)
                    {
                        smooth_scroll_target = scroll_start - altitude_target;
                    }
					else
					{
						smooth_scroll_target = scroll_start - scroll_page_size
							- altitude_target + force_scroll_to_item.target_height;
					}
					smooth_scroll = true;
				}

				altitude -= i.height;
				altitude_target -= i.target_height;
			}

			if (-altitude_target > scroll_page_size)
			{
				scroll_end = scroll_start - altitude_target - scroll_page_size;

				if (scroll_end_over)
				{
					scroll_end += scroll_page_size;
				}
			}
			else
				scroll_end = scroll_start;

			smooth_scroll_target = Mathf.Clamp(smooth_scroll_target, scroll_start, scroll_end);

			scroll_enable = Mathf.Abs(-altitude_target) > scroll_page_size;
			scroll_length = scroll_end - scroll_start;
			scroll_start_bounce = scroll_start - scroll_page_size;
			scroll_end_bounce = scroll_end + scroll_page_size;
			scroll_depth = Camera.main.WorldToScreenPoint(scroll_root.position).z;	

			if (force_scroll_to_bottom)
			{
				smooth_scroll_target = scroll_end;
			}

			// The removed item is destroyed only after the new layout and is already absent from
			// item_list, so it never returns to items.
			DeleteItem(remove_item);

			items = item_list.ToArray();
		}

		/// <summary>
		/// Stacks each active item downward from local y = 0 and derives the scroll range from the
		/// summed target heights; the page size is 95% of the clipper's scaled end.y.
		/// </summary>
		protected virtual void RearrangeNow()
		{
			if (items == null)
				return;

            // The first layout records the root's current y as the start of the range; later
            // layouts keep that value.
            if (!init_scroll_pos_set)
            {
                init_scroll_pos = scroll_root.localPosition.y;
                init_scroll_pos_set = true;
            }

			float altitude = 0;
			float altitude_target = 0;


			scroll_start = init_scroll_pos;
			scroll_page_size = (clipper.end.y * clipper.transform.localScale.y) * 0.95f;

			// The clipper's collider is the area a drag must start on; until it is set
			// ProcessInput does nothing.
			scroll_col = clipper.collider;

			// reorder item O.o!
			foreach (ScrollBoardItem i in items)
			{
				if (!i.gameObject.activeSelf)
					continue;

				Vector3 o = i.transform.localPosition;
				o.y = altitude;
				i.transform.localPosition = o;

				if (force_scroll_to_item == i)	// 如果要聚焦這啥item，那就卷軸移動
				{
                    // Example: page 4, an item whose top lies 4 below the first (altitude_target
                    // -4) and target_height 2; top mode gives start + 4, otherwise start - 4 + 4 +
                    // 2 = start + 2, putting its bottom at the page bottom.
                    if (force_scroll_to_top)
                    {
                        smooth_scroll_target = scroll_start - altitude_target;
                    }
					else
					{
						smooth_scroll_target = scroll_start - scroll_page_size
							- altitude_target + force_scroll_to_item.target_height;
					}
					smooth_scroll = true;
				}

				// altitude places the next item by its current height while altitude_target sums
				// target heights; the two can differ, and only target heights feed the range.
				altitude -= i.height;
				altitude_target -= i.target_height;
			}

			// Example: target heights 2, 2, 2 sum to -6; with page 4, scroll_end = start + 6 - 4 =
			// start + 2, or start + 6 with scroll_end_over. A total of 4 or less leaves scroll_end
			// at scroll_start.
			if (-altitude_target > scroll_page_size)
			{
				scroll_end = scroll_start - altitude_target - scroll_page_size;
				if (scroll_end_over)
				{
					scroll_end += scroll_page_size;
				}
			}
			else
				scroll_end = scroll_start;

			// Keeps any focus target inside the range, so focusing one of the last items stops at
			// scroll_end.
			smooth_scroll_target = Mathf.Clamp(smooth_scroll_target, scroll_start, scroll_end);

			scroll_enable = Mathf.Abs(-altitude_target) > scroll_page_size;
			scroll_length = scroll_end - scroll_start;
			scroll_start_bounce = scroll_start - scroll_page_size;
			scroll_end_bounce = scroll_end + scroll_page_size;
			scroll_depth = Camera.main.WorldToScreenPoint(scroll_root.position).z;	

			if (force_scroll_to_bottom)
			{
				smooth_scroll_target = scroll_end;
			}
		}

		/// <summary>
		/// Call after replacing items: clears selection and focus, snaps the root back to its
		/// initial y once that is known, lays out, then reapplies clipping so new children are
		/// clipped.
		/// </summary>
		protected void PostBuildItemList()
		{
			selected_item = null;
			force_scroll_to_item = null;

			// reset position!
            if (init_scroll_pos_set)
            {
                temp_scroll_pos.Set(scroll_root.localPosition.x, init_scroll_pos, scroll_root.localPosition.z);
                scroll_root.localPosition = temp_scroll_pos;
            }

			RearrangeNow();
			Clipper.Setup_R(scroll_root.gameObject, clipper);
		}

		/// <summary>
		/// Same rebuild, but keeps a given position: the root is placed at remain_temp_scroll_pos_y
		/// and then glides to that value clamped into the new range.
		/// </summary>
		protected void PostBuildItemList(float remain_temp_scroll_pos_y)
		{
			selected_item = null;
			force_scroll_to_item = null;

			// reset position!
            if (init_scroll_pos_set)
            {
                temp_scroll_pos.Set(scroll_root.localPosition.x, remain_temp_scroll_pos_y, scroll_root.localPosition.z);
                scroll_root.localPosition = temp_scroll_pos;
            }

			// The position is set first and then glides toward a clamped target, so a shrinking
			// list does not stay past its end; a scroll-to-bottom target from RearrangeNow is kept.
			RearrangeNow();
			smooth_scroll = true;
			if (!force_scroll_to_bottom)
				smooth_scroll_target = Mathf.Clamp(remain_temp_scroll_pos_y, scroll_start, scroll_end);
			Clipper.Setup_R(scroll_root.gameObject, clipper);
		}

		/// <summary>
		/// Appends one row and rebuilds at the current cached position, so adding rows does not
		/// jump the list back to its start.
		/// </summary>
		protected void PostAddRow(ScrollBoardItem new_row)
		{
			List<ScrollBoardItem> item_list = new List<ScrollBoardItem>();
			if (items != null)
				item_list.AddRange(items);
			item_list.Add(new_row);
			items = item_list.ToArray();
			float remain_temp_scroll_pos_y = temp_scroll_pos.y;
			PostBuildItemList(remain_temp_scroll_pos_y);
		
		}

		public void SetLockTouch(bool b) { lock_touch = b; }

		private Vector3 temp_scroll_pos = new Vector3(0, 0, 0);
		private TouchData touch = new TouchData();

		static ScrollBoardControl captured_layered = null;
		/// <summary>
		/// Per-frame touch handling: press decides whether this board owns the drag, move drags the
		/// root, release either clicks an item or flings, and _UpdateItemPos runs at the end to
		/// advance smoothing.
		/// </summary>
		private void ProcessInput()
		{
			if (input_layer != -1)
				if (InputModule.layer != input_layer)
				{
					// Another input layer is active: touches are ignored, but a running glide
					// still finishes.
					_UpdateItemPos(0);
					return;
				}
			
			if (scroll_col == null)
				return;
	
			float new_pos = 0;

			if(InputModule.SingleTouchDown(ref touch))
			{   
				smooth_scroll = false;
				last_touch.Set(touch);
				first_touch.Set(touch);

				col_start = InputModule.HitCollider(touch.pos);

				scroll_down = false;
				
				if (scroll_enable || always_scroll)
				{
					// main scroll control
					if (col_start == scroll_col)
					{
						scroll_down = true;

						// captured_layered is static and shared by every board; taking it clears
						// the previous owner's drag so only one board scrolls.
						if (captured_layered != null)
							captured_layered.scroll_down = false;
						captured_layered = this;
					}
					else
					{
                        // else, layered scrolling control
						if (!check_layered_scroll || captured_layered == null)
						{
							// The touch hit another collider first, so this checks whether the
							// point also lies over scroll_col, letting drags start on items laid
							// over the board.
							if (InputModule.HitCollider(scroll_col, touch.pos))
							{   
								scroll_down = true;
								captured_layered = this;
							}
						}
					}
				}

				OnTouchDown();
			}
			
			
			if (InputModule.SingleTouchMove(ref touch))
			{
				if (scroll_down)
				{	
					// Both touch points are converted into scroll_root's local space at
					// scroll_depth, so diff is in the same units as the root's local y.
					Vector3 last_point = scroll_root.InverseTransformPoint(last_touch.ToWorldPoint(scroll_depth));
					Vector3 cur_point = scroll_root.InverseTransformPoint(touch.ToWorldPoint(scroll_depth));
					
					Vector3 diff = cur_point - last_point;
					
					// Clamped to the bounce range, so a drag can pull up to one page past either
					// end.
					new_pos = Mathf.Clamp(scroll_root.localPosition.y - diff.y, scroll_start_bounce, scroll_end_bounce);
					
                    temp_scroll_pos.Set(scroll_root.localPosition.x, new_pos, scroll_root.localPosition.z);
					scroll_root.localPosition = temp_scroll_pos;
					
					last_diff = diff.y;
					last_touch.Set(touch);
				}
			}
			
			if (InputModule.SingleTouchUp(ref touch))
			{
				bool skip = false;

				// No longer captured layered!
				if (captured_layered != null)
					captured_layered = null;

				OnTouchUp();

				if (first_touch != null)
				{
					Vector2 m = touch.pos - first_touch.pos;

					// Movement under a tenth of the screen height counts as a tap, e.g. under 108
					// pixels on a 1080-pixel screen; the tap goes to item selection and suppresses
					// the fling.
					if (m.magnitude < Screen.height/10f)
					{
						Process_ItemClick(touch);
						skip = true;
					}
				}
				
				if (scroll_down)
				{	
					Vector3 last_point = scroll_root.InverseTransformPoint(last_touch.ToWorldPoint(scroll_depth));
					Vector3 cur_point = scroll_root.InverseTransformPoint(touch.ToWorldPoint(scroll_depth));
					
					Vector3 diff = cur_point - last_point;
					
					new_pos = Mathf.Clamp(scroll_root.localPosition.y - diff.y, scroll_start_bounce, scroll_end_bounce);

					if (skip)
					{
                        temp_scroll_pos.Set(scroll_root.localPosition.x, new_pos, scroll_root.localPosition.z);
						scroll_root.localPosition = temp_scroll_pos;
						
						// After a tap only overshoot is corrected: the target is the position
						// clamped into range, and smoothing runs only if it was outside.
						smooth_scroll_target = Mathf.Clamp(new_pos, scroll_start, scroll_end);
						smooth_scroll = !(smooth_scroll_target == new_pos);
					}
					else
					{	
                        temp_scroll_pos.Set(scroll_root.localPosition.x, new_pos, scroll_root.localPosition.z);
						scroll_root.localPosition = temp_scroll_pos;
						
						// Fling: the last step repeated ten times, e.g. last_diff 0.05 moves the
						// target 0.5 further, then clamped into range.
						smooth_scroll_target = Mathf.Clamp(new_pos - last_diff * 10, scroll_start, scroll_end);
						smooth_scroll = !(smooth_scroll_target == new_pos);
					}
					// finish scrolling
					scroll_down = false;
				}
				
			}

			_UpdateItemPos(new_pos);
		}

		/// <summary>
		/// Eases the root toward smooth_scroll_target; when the list fits the page, it also pulls a
		/// root above scroll_end back once no drag is active.
		/// </summary>
		private void _UpdateItemPos(float new_pos)
		{
			if (!scroll_enable)
			{
				if (!scroll_down && items != null)
				{
					if (!smooth_scroll)
					{
						if (scroll_root.localPosition.y > scroll_end)
						{
							smooth_scroll_target = scroll_end;
							smooth_scroll = true;
						}
					}
					else if (smooth_scroll_target > scroll_end)
					{
						smooth_scroll_target = scroll_end;
					}
				}
			}
				
			if (smooth_scroll)
			{
				// The step is ten times the remaining distance per second, so the glide slows near
				// the target; distance 2 at 0.016 s gives 0.32. The 0.01 floor lets MoveTowards
				// land exactly on the target and end smoothing.
				float increament_time = Mathf.Abs(smooth_scroll_target - scroll_root.localPosition.y) * 10 * Time.deltaTime;
				if (increament_time < 0.01f) increament_time = 0.01f;
				new_pos = Mathf.MoveTowards(scroll_root.localPosition.y, smooth_scroll_target, increament_time);
                temp_scroll_pos.Set(scroll_root.localPosition.x, new_pos, scroll_root.localPosition.z);
				scroll_root.localPosition = temp_scroll_pos;
                smooth_scroll = !(smooth_scroll_target == new_pos);
			}
			
			EnsureSelectedItemVisible();
		}

		protected virtual void OnTouchDown()
		{

		}

		protected virtual void OnTouchUp()
		{

		}

		/// <summary>
		/// Selects only when the release hits the same collider as the press and lies inside the
		/// clipper, so drags across items and items scrolled out of view do not count; if several
		/// items share the collider, the last one wins.
		/// </summary>
		protected virtual void Process_ItemClick(TouchData touch)
		{
			if (items == null)
				return;
			
			Collider col = InputModule.HitCollider(touch.pos);

			if (col_start == null || col != col_start)
				return;

			if (!clipper.IsTouchInside(touch))
				return;
			
			ScrollBoardItem clicked_item = null;
			
			foreach (ScrollBoardItem i in items)
			{
				if ((i.col == col))
				{
					clicked_item = i;
				}
			}
			
			if (clicked_item != null)
			{
				if (clicked_item != selected_item)
				{
					OnSelChanged(clicked_item);
				}
				else
				{
					OnSameSelClicked();
				}
			}
			
		} // end select item

		/// <summary>
		/// Deselects the previous item before selecting and recording the new one.
		/// </summary>
		protected virtual void OnSelChanged(ScrollBoardItem new_item)
		{
			if (selected_item != null)
				selected_item.OnDeselected();
			
			new_item.OnSelected();
			
			selected_item = new_item;
		}

		protected virtual void OnSameSelClicked()
		{

		}

		/// <summary>
		/// 【Scrollboard】移除所有items
		/// * 重置優先順序，將滾軸歸原位後再移除item！
		/// * 因為拔掉時的重新配置機制會有bug
		/// </summary>
		public virtual void RemoveAllItems()
		{	
			// reset position!
            if (init_scroll_pos_set)
            {
                // The root returns to its initial y before the items go, so the empty rebuild
                // starts from the top.
                scroll_root.localPosition = new Vector3(scroll_root.localPosition.x, init_scroll_pos, scroll_root.localPosition.z);
            }

			// reset important data.
			smooth_scroll = false;
			force_scroll_to_item = null;
			
			// remove items.
			if (items != null)
			{
				for (int i = 0; i < items.Length; i++)
				{
					// Each item goes through the overridable DeleteItem.
					DeleteItem(items[i]);
				}
				items = null;
				PostBuildItemList();	// 會reset
			}
			
		}// 移除所有items
		
		
		/// <summary>
		/// 【Scrollboard】刪除指定item
		/// </summary>
		public virtual void DeleteItem(ScrollBoardItem item)
		{
			// Unity defers Object.Destroy until after the current Update loop, so the object
			// remains usable for the rest of this frame.
			Object.Destroy(item.gameObject);
		}
		
		
		public override void SetInputLayer (int layer)
		{
			input_layer = layer;
		}	
		
		public override void EnableControl(bool b)
		{

		}
		

		/// <summary>
		/// Called every frame from _UpdateItemPos.
		/// </summary>
		public virtual void EnsureSelectedItemVisible ()
		{	
			if (!scroll_down)	// 先跳出，目前不需這機制
				return;
			if (selected_item == null)
				return;
		}
	
	
		/// <summary>
		/// Moves the object out of scroll_root onto the board itself and deactivates it; inactive
		/// items are skipped by the layout, so it takes no space after the next rearrange.
		/// </summary>
		public virtual void HideItem(Transform t)
		{
			t.parent = transform;
			t.gameObject.SetActive(false);
		}// 隱藏一個圖標
		
		
		public virtual void HideItem(Transform[] ts)
		{
			for (int i=0; i<ts.Length; i++)
			{
				HideItem(ts[i]);
			}
		}// 隱藏多數圖標
		
		
		
		public virtual void HideItem(Component[] cs)
		{
			for (int i=0; i<cs.Length; i++)
			{
				HideItem(cs[i].transform);
			}
		}
		
		
		public ScrollBoardItem GetSelectedItem()
		{
			return selected_item;
		}
		
		/// <summary>
		/// Page size from the last layout; 0 before the first one.
		/// </summary>
		public float GetScrollPageSize()
		{
			return scroll_page_size;
		}
		
		
	}// end scroller
}
