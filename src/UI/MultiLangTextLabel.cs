/*
 * Keeps a TextLabel showing the MultiLangTable string for text_id, and sets the text again
 * whenever text_id or the table's revision_id changes.
 */
using UnityEngine;

namespace TelteLor.UI
{
	[RequireComponent( typeof( TextLabel ) )]
	public class MultiLangTextLabel : MonoBehaviour {

		public string text_id;

		TextLabel label;
		string last_text_id;
		int lang_revision_id = -1;

		void Init() {
			label = gameObject.GetComponent<TextLabel>();
			if (label == null)
			{
				label = GetComponent<TextLabel_CustomShader>();
			}
		}

		void Awake () {

			gameObject.tag = "MultiLanguage";

			Init();

			// -1 differs from any table revision, so the first Update with a table present sets
			// the text.
			lang_revision_id = -1;
		}

		public void RefreshMultiLanguage() {
			Update();

		}

		// Update is called once per frame
		void Update () {

			if( last_text_id != text_id || lang_revision_id != MultiLangTable.revision_id )
			{
				if( MultiLangTable.instance != null )
				{
					UpdateText();
				}
			}
		}

		void UpdateText() {
			// The ids are not recorded on this early return, so the check passes again and retries
			// on the next frame.
			if( label.GetRevisionID() < 0 ) return; //아직 폰트가 로딩되지 않은 상태

			label.SetText( MultiLangTable.GetString( text_id ) );

			last_text_id = text_id;
			lang_revision_id = MultiLangTable.revision_id;
		}
	}

}
