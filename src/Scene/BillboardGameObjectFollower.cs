using UnityEngine;

namespace TelteLor.Scene
{
	/// <summary>
	/// Owned by the empty parent that a billboard creates for itself; it mirrors the target's
	/// active state onto the billboard and removes itself once either end is gone.
	/// </summary>
	public class BillboardGameObjectFollower : MonoBehaviour 
	{
		GameObject	follow_target_go;
		GameObject	follower;		// 내가 빌보드 처리할 녀석.

		// Use this for initialization
		void Start () 
		{
		}
		
		// Update is called once per frame
		void Update () 
		{
			// The Equals(null) test also catches a destroyed Unity object whose C# reference is
			// still set.
			if (follow_target_go == null || follow_target_go.Equals(null))
			{
				// Destroying this object also destroys the billboard, since the billboard is
				// parented under it.
				GameObject.Destroy(this.gameObject);
				return;
			}

			if (follower == null || follower.Equals(null))
			{
				GameObject.Destroy(this.gameObject);
				return;
			}


			// follower 가 있는지 체크한다.
			if (follow_target_go.activeInHierarchy == false && follower.activeSelf)
			{
				follower.SetActive(false);
			}
			else if (follow_target_go.activeInHierarchy && follower.activeSelf == false)
			{
				follower.SetActive(true);
			}
		}

		// 초기화과정. 빌보드가 될 GameObject 와 그 빌보드 GameObject를 마음대로 움직이는 Follower GameObject를 성정한다.
		public void Setup( GameObject go, GameObject f)
		{
			// Both must be set before the first Update, or this object destroys itself on that
			// frame.
			follow_target_go = go;
			follower = f;
		}
	}
}
