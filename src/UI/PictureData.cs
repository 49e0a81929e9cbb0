/*
 * Holds one cached picture's texture and load state. Revision goes up whenever the texture is
 * replaced, so that viewers reapply it. Once the picture has been visible for visible_delay_time,
 * a manager load starts. Once it has been hidden for more than three seconds after loading, the
 * default texture goes back in.
 */
using UnityEngine;

namespace TelteLor.UI
{
	public class PictureData
	{
		public enum State
		{
			Unload,
			Loading,
			Load,
		}

		public int revision;
		public string file_path;
		public string url;
		public Texture tex;
		public State state;
		public float start_visible_time;
		public float last_visible_time;
		public float last_invisible_time;
		/// <summary>
		/// Counted from the first visible report since creation, the last unload or the last failed
		/// load.
		/// </summary>
		public float visible_delay_time = 3.0f;

		public PictureData( string u, string fp, Texture t )
		{
			revision = 1;
			url = u;
			file_path = fp;
			tex = t;
			state = State.Unload;
			start_visible_time = 0.0f;
		}

		public void OnLoading()
		{
			state = State.Loading;
		}

		public void OnLoad(Texture t)
		{
			state = State.Load;
			tex = t;

			revision++;
		}

		public void OnUnload(Texture t)
		{
			state = State.Unload;
			tex = t;
			start_visible_time = 0.0f;

			revision++;
		}

		/// <summary>
		/// The revision does not change, so viewers keep their texture. Resetting the start time
		/// makes a retry wait the full delay again.
		/// </summary>
		public void OnLoadFail()
		{
			state = State.Unload;
			start_visible_time = 0.0f;
		}

		public void OnVisible()
		{
			last_visible_time = Time.time;
			// Resetting this makes the hidden timer start over the next time the picture is
			// hidden.
			last_invisible_time = 0.0f;

			switch( state )
			{
				case State.Unload:
					if (start_visible_time == 0.0f)
					{
						start_visible_time = Time.time;
					}

					if ((last_visible_time - start_visible_time) >= visible_delay_time )
					{
						// The manager loads only one picture at a time. If it is busy, the next
						// visible report tries again.
						if (PictureDataManager.instance.IsLoading() == false)
						{
							PictureDataManager.instance.LoadPicture(this);
						}
					}
					break;
				case State.Loading:
					break;
				case State.Load:
					break;
			}
		}

		public void OnInvisible(MeshSprite ms)
		{
			if (state == State.Load)
			{
				// A value of 0 means the hidden timer has not started. If the picture is first
				// hidden at 10 seconds, it is unloaded on the first hidden report after 13.
				if (last_invisible_time == 0.0f)
				{
					last_invisible_time = Time.time;
				}

				//일정시간(3초) 후에 텍스쳐 해제
				if(Time.time - last_invisible_time > 3.0f )
				{
					OnUnload(PictureDataManager.instance.default_picture);
					PictureDataManager.instance.AddUnloadedPictureCount();

					ms.SetTexture(PictureDataManager.instance.default_picture);
				}
			}
		}
	}
}
