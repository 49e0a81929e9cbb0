/*
 * Shares UI materials among renderers through a static dictionary keyed by shader, main texture
 * and render queue. Find_n_Create loads the requested values into one reusable probe material to
 * look up a match, and creates and stores a new material when none is found. Outside play mode it
 * returns a fresh material that is not cached. RenewMaterial swaps a renderer's shared material
 * only when it differs, and DiscardMaterial removes a material from the cache and destroys it.
 * CleanUp empties the cache without destroying anything.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace TelteLor {
namespace UI {

public class MatCompare : IEqualityComparer<Material> {
	public bool Equals(Material x, Material y) {
		if (x.renderQueue != y.renderQueue)
			return false;

		if (x.mainTexture != y.mainTexture)
			return false;

		if (x.shader != y.shader)
			return false;

		return true;
		
	}
	
	/// <summary>
	/// The hash uses only the main texture, 1 when it is absent, so materials that Equals treats as
	/// equal hash alike. Shader and queue are then told apart by Equals.
	/// </summary>
	public int GetHashCode(Material obj) {
		return obj.mainTexture != null ? ( obj.mainTexture.GetInstanceID() % 255 ) : 1;
	}

}

public class MatManager {

	static Dictionary<Material,Material> ms = new Dictionary<Material, Material>( new MatCompare() );

	static Material temp_value;
	/// <summary>
	/// Property id of "_MainTex", looked up on the first CheckEqual call.
	/// </summary>
	static int main_texture_id = -1;
	
	public static void CleanUp() {
		ms.Clear();
	}
	
	public static Material Find_n_Create( Shader shader, Texture tex, int render_queue ) {
		if (shader == null )
			return null;

		if (!Application.isPlaying) {
			return MakeNewMaterial( shader, tex, render_queue );
		}
		
		if (temp_value == null) {
			temp_value = new Material( Shader.Find( "DSCommon/UI/Basic" ) );
		}
		temp_value.shader = shader;
		temp_value.mainTexture = tex;
		temp_value.renderQueue = render_queue;
		temp_value.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor | HideFlags.NotEditable;
		
		// The new material itself becomes the key, because the probe is overwritten on the next
		// call.
		if (!ms.ContainsKey( temp_value )) {
			Material m = MakeNewMaterial( shader, tex, render_queue );
			ms.Add( m, m );
			return m;
		}

		return ms[temp_value];
	}

	public static Material MakeNewMaterial( Shader shader, Texture tex, int render_queue ) {
		Material t_mat = new Material( shader );

		if (tex != null) {
			t_mat.mainTexture = tex;
		}

		t_mat.renderQueue = render_queue;
		t_mat.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor | HideFlags.NotEditable; // to prevent 'DestroyImediate'
		return t_mat;
	}
	
	public static bool CheckEqual( Material t, Shader shader, Texture tex, int render_queue ) {
		if (main_texture_id == -1) {
			main_texture_id = Shader.PropertyToID("_MainTex");
		}
		return t.renderQueue == render_queue &&
		       t.GetTexture(main_texture_id) == tex &&
		       t.shader == shader;
	}
	
	/// <summary>
	/// Returns true when a material was assigned. An empty slot is filled without comparing.
	/// </summary>
	public static bool RenewMaterial( Renderer r, Shader shader, Texture tex, int render_queue ) {
		if (r.sharedMaterial == null) {
			r.sharedMaterial = MatManager.Find_n_Create( shader, tex, render_queue );
			return true;
		}
		if (CheckEqual(r.sharedMaterial, shader, tex, render_queue)) {
			return false;
		}
		r.sharedMaterial = MatManager.Find_n_Create( shader, tex, render_queue );
		return true;
		
	}
	
	public static void DiscardMaterial( Material t ) {
		if (t == null) {
			return;
		}
		
		ms.Remove( t );

		GameObject.DestroyImmediate(t);
	}


}

}
}
