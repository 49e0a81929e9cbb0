/*
 * Scrolls a grid of ScrollBoardItemH objects sideways by moving scroll_root along its local x axis
 * inside a Clipper window. RearrangeNow places active items in columns of item_row cells from left
 * to right, then uses the total width to choose the scroll range and whether scrolling is allowed,
 * with scroll_enable_pivot_value changing both rules. ProcessInput, run from Update, handles
 * press, drag, fling and tap each frame and also eases the root toward smooth_scroll_target.
 * Selecting the last item sets scroll_to_end, which the next layout turns into a glide to
 * scroll_start. Start builds the first layout, so the clipper and root must be assigned by then.
 */
using UnityEngine;
using TelteLor;

namespace TelteLor.UI
{
	public class ScrollBoardControlH : BaseControl
	{
		public Transform scroll_root = null;
		public Clipper clipper = null;
		
		/// <summary>
		/// Must equal InputModule.layer exactly for this board to read touches.
		/// </summary>
		public int input_layer = 0;
		
		public ScrollBoardItemH[] items = null;
		protected bool rearrange = false;
		
		protected bool init_scroll_pos_set = false;
		protected float init_scroll_pos = 0f;

		protected Collider scroll_col = null;
		protected float scroll_page_size = 0f;
		public float scroll_start = 0f;
		public float scroll_end = 0f;
		protected float scroll_start_bounce = 0;
		protected float scroll_end_bounce = 0;
		public float scroll_start_interval = 0f;
		public float scroll_end_interval = 0f;
		/// <summary>
		/// 0 uses the plain page-width rule; -1 always enables scrolling; a positive value is the
		/// content width that must be exceeded to scroll, and below it the range is centred on the
		/// content.
		/// </summary>
		public float scroll_enable_pivot_value = 0f;
		protected TouchData last_touch = null;
		protected TouchData first_touch = null;
		protected float last_diff = 0f;
		protected float scroll_depth = 0f;
		protected float scroll_length = 0f;
		protected bool smooth_scroll = false;
		protected float smooth_scroll_target = 0f;
		protected float smooth_scroll_speed = 0f;
		protected bool scroll_enable = false;
		// seletion
		protected Collider col_start = null;
		
		/// <summary>
		/// True while a drag started on this board is in progress.
		/// </summary>
		protected bool scroll_right = false;
		protected ScrollBoardItemH selected_item = null;
		/// <summary>
		/// Set by selecting the last item; the next RearrangeNow glides to scroll_start, and the
		/// flag clears when that glide ends.
		/// </summary>
		protected bool scroll_to_end = false;
		/// <summary>
		/// Cells per column; items fill a column top to bottom before moving right.
		/// </summary>
		public int item_row = 1;	//分開幾行顯示
		
		public virtual void Awake()
		{
		}
		
		/// <summary>
		/// Builds the first layout so the scroll range exists before any input.
		/// </summary>
		public virtual void Start()
		{
			// decide scroll info
			PostBuildItemList();
		}
		
		/// <summary>
		/// Input, including the per-frame glide, runs before any deferred layout.
		/// </summary>
		public virtual void Update()
		{
			ProcessInput();

			if (rearrange)
			{
				RearrangeNow();
				rearrange = false;
			}
		}
		
        /// <summary>
        /// Rebuilds, then glides back to the initial x; the speed is the last fling size clamped to
        /// 2..100.
        /// </summary>
        public void ResetScrollPos()
        {
            PostBuildItemList();
            smooth_scroll_target = init_scroll_pos;
            smooth_scroll = true;
            smooth_scroll_speed = Mathf.Clamp(Mathf.Abs( -last_diff*10), 2f, 100f);
            scroll_right = false;
        }
		public void MarkRearrange() { rearrange = true; }
		
		/// <summary>
		/// White marks scroll_start, blue scroll_end, yellow the right edge of one page from the
		/// initial x, and green a content width estimated as the first item's width times the item
		/// count.
		/// </summary>
		public void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.white;
			Gizmos.DrawLine(transform.TransformPoint(new Vector3(scroll_start, -0.8f, 0)),
				transform.TransformPoint(new Vector3(scroll_start, 0.8f, 0)));
			
			Gizmos.color = Color.blue;
			Gizmos.DrawLine(transform.TransformPoint(new Vector3(scroll_end, -0.8f, 0)),
				transform.TransformPoint(new Vector3(scroll_end, 0.8f, 0)));

			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(transform.TransformPoint(new Vector3(init_scroll_pos+scroll_page_size, -0.8f, 0)),
				transform.TransformPoint(new Vector3(init_scroll_pos+scroll_page_size, 0.8f, 0)));

			if(items!=null)
			{
				if(items.Length>0)
				{
					float all_width = items[0].width*items.Length;
					Gizmos.color = Color.green;
					Gizmos.DrawLine(transform.TransformPoint(new Vector3(init_scroll_pos + all_width, -0.8f, 0)),
						transform.TransformPoint(new Vector3(init_scroll_pos+ all_width, 0.8f, 0)));
				}
			}
		}
		
		/// <summary>
		/// Places items in a grid and sets the range. w_offset is the gap between the root's
		/// initial x and the clipper's x; it is taken off both sides of the clipper's scaled width
		/// to give the page size.
		/// </summary>
		public virtual void RearrangeNow()
		{
			if(items == null)
				return;
			
			if (!init_scroll_pos_set)
			{
				init_scroll_pos_set = true;
				init_scroll_pos = scroll_root.localPosition.x;
			}
			
			bool last_scroll_enable = scroll_enable;
			float alt = 0;
			float w_offset = init_scroll_pos - clipper.transform.localPosition.x;
			
			scroll_page_size = (clipper.end.x * clipper.transform.localScale.x) - (w_offset * 2);
			scroll_col = clipper.collider;
			
			int items_count=0;	//應該是放在排的最左上方!!
			Vector3 anchor_pnt = Vector3.zero; //應該是放在排的最左上方!!
			float top_y = 0f;
			float last_width = 0f;
			// reorder item O.o!
			foreach (ScrollBoardItemH i in items)
			{
				if (!i.gameObject.activeSelf)
				{
					continue;
				}
				
				// The first active item fixes the anchor: its y becomes the top row, and its z is
				// kept for every item.
				if(items_count == 0)
				{
					anchor_pnt = i.transform.localPosition;	//不變!!
					top_y = anchor_pnt.y;
				}
				anchor_pnt.x = alt;	//左右位置
				// Each new column restarts y from the top row's y.
				if(items_count != 0 && (items_count%item_row == 0))
				{
					anchor_pnt.y = top_y;	//y軸位置
				}
				i.transform.localPosition = anchor_pnt;
				
				anchor_pnt.y -= i.height;
				
				// alt grows by a column's width only when that column fills; with item_row 2 and
				// five items 3 wide it becomes 3, then 6, then 9 after the partial column.
				if((items_count+1)%item_row == 0)
				{
					alt+=i.width;
				}
				last_width = i.width;
				
				items_count++;	//順序數目
			}//end each.
			// A last column that is only partly filled takes its width too.
			if(items_count%item_row != 0)
			{
				alt+=last_width;
			}
			
			// With a positive pivot larger than the content, content narrower than the page keeps
			// start at init_scroll_pos and end at scroll_page_size itself.
			if (alt < scroll_page_size && alt < scroll_enable_pivot_value)
			{
				// 未達scroll page width, 巡獵範圍大於item width
				scroll_start = init_scroll_pos;
				scroll_end = scroll_page_size;
			}
			else if (alt < scroll_enable_pivot_value)
			{
				// Content at least a page wide but under the pivot gets a range of its full width
				// centred on init_scroll_pos, e.g. alt 10 gives init - 5 to init + 5.
				scroll_start = init_scroll_pos - alt * 0.5f;
				scroll_end = scroll_start + alt;
			}
			else if(scroll_enable_pivot_value != 0)
			{
				// Pivot -1 with content narrower than the page pins start and end at
				// init_scroll_pos.
				if (scroll_enable_pivot_value == -1 && alt < scroll_page_size)
				{

					scroll_start = init_scroll_pos;
					scroll_end = init_scroll_pos;
				}
				else 
				{
					// Otherwise the root may move left by the overflow: start = init - (alt -
					// page) and end comes back to init, e.g. alt 20 and page 12 give init - 8 to
					// init.
					scroll_start = init_scroll_pos - (alt - scroll_page_size);
					scroll_end = scroll_start + (alt - scroll_page_size);
				}
			}
			else if (alt < scroll_page_size)
			{
				scroll_start = init_scroll_pos;
				scroll_end = scroll_page_size;
			}
			else
			{
				scroll_start = init_scroll_pos - (alt - scroll_page_size);
				scroll_end = scroll_start + (alt - scroll_page_size);
			}
			
			// Scrolling is always on for pivot -1, needs content wider than a positive pivot, and
			// otherwise needs content wider than the page.
			if (scroll_enable_pivot_value == -1)
			{
				scroll_enable = true;
			}
			else if (scroll_enable_pivot_value > 0)
			{
				scroll_enable = scroll_enable_pivot_value < alt;
			}
			else
			{
				scroll_enable = Mathf.Abs(-alt) > scroll_page_size;
			}
			
			scroll_length = scroll_end - scroll_start;
			scroll_start_bounce = scroll_start - scroll_page_size;
			scroll_end_bounce = scroll_end + scroll_page_size;
			scroll_depth = Camera.main.WorldToScreenPoint(scroll_root.position).z;
			
			// Any glide in progress is cancelled here and restarted below only when needed.
			smooth_scroll = false;

			// When scrolling has just been switched off or the content is narrower than the page,
			// the root glides back to scroll_start.
			if((!scroll_enable && last_scroll_enable) || alt < scroll_page_size )
			{
				smooth_scroll_target = scroll_start;
				smooth_scroll = true;
				smooth_scroll_speed = scroll_page_size*2;
			}

			// scroll_start is the furthest left the root can go, which shows the far end of wider
			// content, so selecting the last item brings it into view.
			if(scroll_to_end == true && alt > scroll_page_size)
			{
				smooth_scroll_target = scroll_start;
				smooth_scroll = true;
			}
		}
		
		/// <summary>
		/// Clears selection, lays out and reapplies clipping; call after changing items.
		/// </summary>
		protected void PostBuildItemList()
		{
			selected_item = null;

			RearrangeNow();
			
			Clipper.Setup_R(scroll_root.gameObject, clipper);
		}
		
		private void ProcessInput()
		{
			
			if (InputModule.layer != input_layer)
				return;
			
			// These InputModule calls return null when that event did not happen this frame.
			TouchData touch = InputModule.SingleTouchDown();
			if (touch != null)
			{
				
				smooth_scroll = false;
				last_touch = touch;
				first_touch = touch;
				
				col_start = InputModule.HitCollider(touch.pos);
				
				scroll_right = false;
				
				// Depth is refreshed on every press, so touches map onto the board's current
				// plane.
				scroll_depth = Camera.main.WorldToScreenPoint(scroll_root.position).z;
				
				if (scroll_enable)
				{
					if (col_start == scroll_col)
					{
						scroll_right = true;
					}
					else
					{
						RaycastHit hit = new RaycastHit();
						// The press hit another collider first; a ray test against scroll_col
						// alone lets drags start on items laid over the board.
						if (InputModule.HitCollider(scroll_col, touch.pos, ref hit))
						{
							// layered scrolling control
							scroll_right = true;
						}
					}
				}
			}
			
			touch = InputModule.SingleTouchMove();
			
			if (touch != null)
			{
				if (scroll_right)
				{	// Scrolling state
					Vector3 last_point = scroll_root.InverseTransformPoint(last_touch.ToWorldPoint(scroll_depth));
					Vector3 cur_point = scroll_root.InverseTransformPoint(touch.ToWorldPoint(scroll_depth));
					
					Vector3 diff = cur_point - last_point;

					// x is just negitive of y
					float new_pos = Mathf.Clamp(scroll_root.localPosition.x + diff.x,
					                   			scroll_start_bounce, scroll_end_bounce);

					// Drag: root x follows the finger's local x delta, clamped up to one page past
					// either end.
					scroll_root.localPosition = new Vector3(new_pos, 
					                                        scroll_root.localPosition.y, 
					                                        scroll_root.localPosition.z);
					
					last_diff = diff.x;
					last_touch = touch;
				}
			}
			
			touch = InputModule.SingleTouchUp();
			
			if (touch != null)
			{
				if (scroll_right)
				{	// finish scrolling with fling motion
					Vector3 last_point = scroll_root.InverseTransformPoint(last_touch.ToWorldPoint(scroll_depth));
					Vector3 cur_point = scroll_root.InverseTransformPoint(touch.ToWorldPoint(scroll_depth));
					
					Vector3 diff = cur_point - last_point;
					
					float new_pos = Mathf.Clamp(scroll_root.localPosition.x + diff.x,
					                            scroll_start_bounce, scroll_end_bounce);
					scroll_root.localPosition = new Vector3(
						new_pos, 
						scroll_root.localPosition.y, 
						scroll_root.localPosition.z);
					
					// The fling target adds ten times the last step, e.g. last_diff -0.2 moves it
					// 2 units further left, then clamps into range.
					smooth_scroll_target = Mathf.Clamp(new_pos + last_diff * 10, scroll_start, scroll_end);
					smooth_scroll = !(smooth_scroll_target == new_pos);
					smooth_scroll_speed = Mathf.Clamp(Mathf.Abs( -last_diff*10), 2f, 100f);
					
					scroll_right = false;
				}
				
				// A tap is less than a fixed 10 pixels of movement from the press; it is tested
				// even after a drag ends.
				if (first_touch != null)
				{
					Vector2 m = touch.pos - first_touch.pos;
					
					if (m.magnitude < 10)
					{
						Process_ItemClick(touch);
					}
				}
			}
			
			
			
			if (smooth_scroll)
			{
				// Step is ten times the remaining distance per second with a 0.03 floor, so the
				// glide slows near the target and then lands on it exactly.
				float increament_time = Mathf.Abs(smooth_scroll_target - scroll_root.localPosition.x) * 10 * Time.deltaTime;
				if(increament_time < 0.03f)
					increament_time = 0.03f;
				
				float new_pos = Mathf.MoveTowards(scroll_root.localPosition.x, smooth_scroll_target, increament_time);
				scroll_root.localPosition = new Vector3(
					new_pos, 
					scroll_root.localPosition.y, 
					scroll_root.localPosition.z);
				
				smooth_scroll = !(smooth_scroll_target == new_pos);
				
				// Once the glide lands, a pending scroll_to_end request is treated as done.
				if(!smooth_scroll && scroll_to_end)
					scroll_to_end = false;
			}
		}
		
		/// <summary>
		/// Counts only a release on the same collider as the press and inside the clipper; the last
		/// matching item wins.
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

			ScrollBoardItemH clicked_item = null;

			foreach (ScrollBoardItemH i in items)
			{
				if (i.col == col)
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

		protected virtual void OnSelChanged(ScrollBoardItemH new_item)
		{
			// Unity's bool conversion on an Object is false for null or destroyed objects, so a
			// destroyed previous selection is not called.
			if (selected_item)
			{
				selected_item.OnDeselected();
			}
			selected_item = new_item;
			scroll_to_end = false;
            // scroll_to_end is set only when the new item is the last array entry and there is
            // more than one; it takes effect at the next RearrangeNow.
            if(items != null && items.Length > 1)
            {
				if(new_item == items[items.Length-1])
				{
					scroll_to_end = true;	// 最後一個需要往前移
				}
            }
			new_item.OnSelected();
		}
		
		protected virtual void OnSameSelClicked()
		{
			
		}

		/// <summary>
		/// Destroys every item, clears the array and rebuilds; the layout step returns at once when
		/// items is null, so the range values from the last layout are kept.
		/// </summary>
		public virtual void RemoveAllItems()
		{
			if (items != null)
			{
				for (int i = 0; i < items.Length; i++)
				{
					DeleteItem(items[i]);
				}
				
				items = null;
				PostBuildItemList();
			}
			
		}// 移除所有items
		
		/// <summary>
		/// 【Scrollboard】刪除指定item
		/// </summary>
		/// <param name='item'>
		/// Item.
		/// </param>
		public virtual void DeleteItem(ScrollBoardItemH item)
		{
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
		/// Reparents the object to the board itself and deactivates it; the layout skips inactive
		/// items.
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
		
		/// <summary>
		/// Empty override point that receives an item.
		/// </summary>
		public virtual void OnItemFold(ScrollBoardItemH c){}
	}
	
}
