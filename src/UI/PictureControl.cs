/*
 * Links a MeshSprite to a shared PictureData. Each frame it reports whether the renderer is shown,
 * which lets the data load after a delay or unload when hidden. It applies the data's texture
 * whenever the data's revision moves past the one already applied.
 */
using UnityEngine;


namespace TelteLor.UI
{
	[RequireComponent(typeof(MeshSprite))]
	public class PictureControl : MonoBehaviour
	{
		PictureData picData;
		MeshSprite ms;
		MeshRenderer mr;
		/// <summary>
		/// PictureData revisions start at 1 and only go up, so -1 makes the first visible update
		/// apply the texture.
		/// </summary>
		int revision_id = -1;
		bool update_state = true;
		// Use this for initialization
		void Start()
		{

		}

		// Update is called once per frame
		void Update()
		{
			if( update_state )
			{
				UpdatePicData();
			}
		}

		public void StopUpate()
		{
			// Stops the per-frame visibility reports. Any Setup call turns them back on.
			update_state = false;
		}

		public void Setup(PictureData p)
		{
			picData = p;
			revision_id = -1;
			update_state = true;
			UpdatePicData();
		}

		public void Setup(string picture_url, string file_path)
		{
			// An empty url or path leaves the current picture and state unchanged.
			if( string.IsNullOrEmpty( picture_url ) ) return;
			if (string.IsNullOrEmpty(file_path) ) return;

			PictureData p = PictureDataManager.GetPictureData( picture_url, file_path );

			if (p != null)
			{
				Setup(p);
			}
		}

		public void Setup(string picture_url, string file_path, float visible_delay_time )
		{
			if( string.IsNullOrEmpty( picture_url ) ) return;
			if( string.IsNullOrEmpty( file_path ) ) return;

			// PictureData is cached by file path, so the delay set below changes that entry for
			// every control sharing the path. With a null default, tex stays null until loaded,
			// and the sprite keeps its current texture.
			PictureData p = PictureDataManager.GetPictureData( picture_url, file_path, null );

			if( p != null )
			{
				p.visible_delay_time = visible_delay_time;
				Setup( p );
			}
		}

		public void Setup_ForImage( string picture_url, string file_path )
		{
			if (string.IsNullOrEmpty(picture_url)) return;
			if (string.IsNullOrEmpty(file_path)) return;

			PictureData p = PictureDataManager.GetPictureData(picture_url, file_path, null);

			if (p != null)
			{
				p.visible_delay_time = 0.0f;
				Setup(p);
			}
		}

		public int GetRevisionID()
		{
			return revision_id;
		}


		void UpdatePicData()
		{
			if( picData == null ) return;

			if( ms == null )
			{
				ms = GetComponent<MeshSprite>();
			}

			if (mr == null)
			{
				mr = GetComponent<MeshRenderer>();
			}

			// A disabled renderer counts as hidden. Returning here skips the revision check, so no
			// texture is applied while hidden.
			if (mr != null)
			{
				if (mr.enabled == false)
				{
					picData.OnInvisible(ms);
					return;
				}
			}

			picData.OnVisible();

			if( picData.revision == revision_id ) return;
			revision_id = picData.revision;

			if( picData.tex != null )
			{
				ms.SetTexture(picData.tex);
			}


		}
	}
}
