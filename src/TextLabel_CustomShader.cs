/*
 * Renders a TextLabel with the Shader assigned to the shader field, returning that field from
 * GetShader.
 */
using UnityEngine;

namespace TelteLor
{
	namespace UI
	{
		[RequireComponent(typeof(MeshRenderer))]
		[RequireComponent(typeof(MeshFilter))]
		[ExecuteInEditMode]
		public class TextLabel_CustomShader : TextLabel
		{
			
			public	Shader	shader;
			
			public TextLabel_CustomShader()
			{
			
			}
			
			public override Shader GetShader()
			{
				return this.shader;
			}
		}
	}
}
