using UnityEngine;

namespace TelteLor.DataFile
{
	// RigManager.Attach로 몸체에 붙이는 파츠 정보.
	public class RigData : MonoBehaviour
	{
		public string[] slots;				// 채울 슬롯 이름들
		public string target;				// 붙일 자식 노드 이름
		public string lightProbeAnchor;		// 라이트 프로브 앵커 노드 이름
		public string[] bones;				// SkinnedMeshRenderer 본 이름들 (순서대로)

		public Vector3 local_position;
		public Quaternion local_rot = Quaternion.identity;
		public Vector3 local_scale = Vector3.one;
	}
}
