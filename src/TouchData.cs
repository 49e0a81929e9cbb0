/*
 * Holds a finger id and a screen position for a touch or pointer. Raw input positions go through
 * InputModule.InputToScreen, and the main camera maps the stored position to world space.
 */
using UnityEngine;

namespace TelteLor{
public class TouchData{
	public int fingerId;
	public Vector2 pos;

	public TouchData(){
	}
	public TouchData(TouchData t){
		fingerId = t.fingerId;
		pos = t.pos;
	}
  /// <summary>
  /// A Vector2 input carries no finger id, so it is fixed at 1; Set(Vector2) below keeps whatever
  /// id is already stored.
  /// </summary>
  public TouchData(Vector2 p){
    fingerId = 1;
    pos = InputModule.InputToScreen(p);
  }
	public TouchData(Touch t){
		fingerId = t.fingerId;
    pos = InputModule.InputToScreen(t.position);
	}
	public void Set(TouchData t){
		fingerId = t.fingerId;
		pos = t.pos;
	}
	public void Set(Touch t){
		fingerId = t.fingerId;
    pos = InputModule.InputToScreen(t.position);
	}
  public void Set(Vector2 p){
    pos = InputModule.InputToScreen(p);
  }
	public Vector3 ToWorldPoint(float depth){
		return Camera.main.ScreenToWorldPoint (new Vector3(pos.x,pos.y,depth));
	}
  /// <summary>
  /// Flips y against the screen height before converting: with a height of 1080, a pos.y of 100
  /// becomes 980.
  /// </summary>
  public Vector3 ToWorldPoint_InvY(float depth){
		return Camera.main.ScreenToWorldPoint (new Vector3(pos.x,Screen.height-pos.y,depth));
  }
}
}
