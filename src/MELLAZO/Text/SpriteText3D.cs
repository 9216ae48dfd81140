/*
 * Renders bitmap-font text as a flat mesh of fixed character slots. Create makes a GameObject and
 * calls _Init. _Init lays out _Limit quads once, taking alignment and line breaks from the
 * optional initial string, and loads a font texture from Resources. SetText later rewrites only
 * the UVs, so each slot shows one cell of the font texture while the quad positions stay fixed. A
 * different layout needs a new instance.
 */
using UnityEngine;

namespace MELLAZO.Text
{
	public class SpriteText3D : MonoBehaviour
	{
		
		/// <summary>
		/// The alignment left.
		/// </summary>
		public const int ALIGN_LEFT = -1;
		
		/// <summary>
		/// The align right.
		/// </summary>
		public const int ALIGN_RIGHT = 1;
		
		/// <summary>
		/// The align center.
		/// </summary>
		public const int ALIGN_CENTER = 0;

		// The w of the size.
		private const float SIZE_W = 0.01f;		
		
		// The h of the size.
		private const float SIZE_H = 0.013f;						

		// The code empty.
		private const int CODE_EMPTY = 99;

		// The code space.
		private const int CODE_SPACE = -1;

		// The code enter.
		private const int CODE_ENTER = -23;
		
		// The limit.
		private int _Limit;
		
		// The font.
		private string _Font;
		
		// The w step.
		private int _WStep;

		// The w step float.
		private float _WStepF;
		
		// The v start.
		private float _VStart;
		
		// The v size.
		private float _VSize;
		
		// The start code.
		private int _StartCode;
		
		
		/// <summary>
		/// The align.
		/// </summary>
		public int Align {
			get;
			private set;
		}
		
		/// <summary>
		/// Create the specified name, limit, layer, align, scale, color, font, str, w_step, v_start, v_size and start_code.
		/// </summary>
		/// <param name="w_step">   W step.</param>
		/// <param name="v_start">  V start.</param>
		/// <param name="v_size">   V size.</param>
		/// <param name="start_code">   Start code.</param>
		public static SpriteText3D Create(string name, int limit, int layer, int align, float scale, Color color, string font, string str = null, int w_step = 25, float v_start = 0.76f, float v_size = 0.21f, int start_code = 33)
		{
			GameObject gameObj = new GameObject(name);
			SpriteText3D spText3D =  gameObj.AddComponent<SpriteText3D>();
			spText3D._Init(limit, layer, align, scale, color, font, str, w_step, v_start, v_size, start_code);

			return spText3D;
		}
		
		protected void _Init(int limit, int layer, int align, float scale, Color color, string font, string str = null, int w_step = 25, float v_start = 0.76f, float v_size = 0.21f, int start_code = 33)
		{
			gameObject.layer = layer;
			
			this._Limit = limit;
			this.Align = align;
			this._WStep = w_step;
			this._WStepF = w_step;
			this._VStart = v_start;
			this._VSize = v_size;
			this._StartCode = start_code;
			
			Mesh mesh = new Mesh();
			gameObject.AddComponent<MeshFilter>().mesh = mesh;
			
			Vector3[] vertices = new Vector3[_Limit * 4];
			Vector2[] uv = new Vector2[_Limit * 4];
			int[] triangles = new int[_Limit * 6];
			
			float w = SIZE_W * scale;
			float h = SIZE_H * scale;

			float pos_start = 0;
			if (Align == ALIGN_CENTER) {
				// Centers a row of _Limit slots. With limit 10 and scale 1, w is 0.01 and
				// pos_start is (-0.15 - 0.01) * 0.5 = -0.08.
				pos_start = ((_Limit * w * 1.5f * -1) - w) * 0.5f;
				if (str != null) {
					int idx = str.IndexOf('\n');
					// Only a newline after the first character triggers this. The start is then
					// recomputed from the longest line, scanning at most 1000 lines.
					if (idx > 0) {
						idx = 0;
						int wd = 0;
						for (int i = 0; i < 1000; i++) {
							int enter_idx = str.IndexOf('\n', idx);
							int cnt;
							if (enter_idx < 0) {
								cnt = str.Length - idx;
							} else {
								cnt = enter_idx - idx;
							}
							if (wd < cnt) {
								wd = cnt;
							}
							idx = enter_idx + 1;
							if (enter_idx < 0)
								break;
						}
						pos_start = ((wd * w * 1.5f * -1) - w) * 0.5f;
					}
				}
			}
			
			float pos_x = w + pos_start;
			float pos_y = 0;
			
			for (int i = 0; i < _Limit; i++) {
				
				int v = i * 4;
				vertices[v + 3]	= new Vector3(pos_x - w, pos_y - h);
				vertices[v + 2]	= new Vector3(pos_x - w, pos_y + h);
				vertices[v + 1]	= new Vector3(pos_x + w, pos_y + h);
				vertices[v]		= new Vector3(pos_x + w, pos_y - h);
				
				// Each quad is two triangles, (v, v+3, v+1) and (v+3, v+2, v+1), over its
				// bottom-right, top-right, top-left and bottom-left corners.
				triangles[i * 6] = v;
				triangles[i * 6 + 1] = v + 3;
				triangles[i * 6 + 2] = v + 1;
				triangles[i * 6 + 3] = v + 3;
				triangles[i * 6 + 4] = v + 2;
				triangles[i * 6 + 5] = v + 1;
				
				pos_x += w * 1.5f;
				
				// A newline at slot i still gets its quad on the current row. The next slot
				// restarts the row one line, 2h, lower.
				if (str != null && i < str.Length && str[i] == '\n') {
					pos_x = w + pos_start;
					pos_y -= h * 2f;
				}
			}
			
			mesh.vertices = vertices;
			mesh.uv = uv;
			mesh.triangles = triangles;
			
			gameObject.AddComponent<MeshRenderer>();
			gameObject.GetComponent<Renderer>().material.shader = Shader.Find("Transparent/Constant");
			gameObject.GetComponent<Renderer>().material.mainTexture = Resources.Load("tex/font/" + font) as Texture2D;
			gameObject.GetComponent<Renderer>().material.color = color;
		}
		
		public void SetText(string text)
		{
			MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
			
			Vector2[] uv = meshFilter.mesh.uv;
			
			// wu is one glyph's UV width, which is 1/25 with the default w_step.
			float wu = 1.0f / _WStepF;
			
			int t = 0;
			for (int i = 0; i < _Limit; i++) {
				int v = i * 4;
				int ac = CODE_EMPTY;
				if (text.Length > t) {
					bool isOn = false;
					if (Align == ALIGN_RIGHT) {
						// Right alignment fills only the last text.Length slots. For example,
						// limit 10 with a 3-character text uses slots 7, 8 and 9.
						if (i > _Limit - 1 - text.Length) {
							isOn = true;
						}
					} else {
						isOn = true;
					}
					if (isOn) {
						// With start_code 33, space maps to -1 and newline to -23, and both are
						// drawn as the blank code 99. Characters past _Limit slots are dropped.
						ac = text[t++] - _StartCode;
						if (ac == CODE_ENTER || ac == CODE_SPACE) {
							ac = CODE_EMPTY;
						}
					}
				}
					
				
				// u is the texture row and lu the left edge of the column. For example, 'A' (65)
				// gives code 32, so u = 1, lu = 32/25 - 1 = 0.28 and lv = 0.76.
				int u = ac / _WStep;
				float lu = ac / _WStepF - u;
				
				float lv = _VStart * u;
				
				uv[v]		= new Vector2(lu + wu, lv - _VSize);
				uv[v + 1]	= new Vector2(lu + wu, lv);
				uv[v + 2]	= new Vector2(lu, lv);
				uv[v + 3]	= new Vector2(lu, lv - _VSize);
			}
			
			meshFilter.mesh.uv = uv;
		}
		
		/// <summary>
		/// Font ID.
		/// </summary>
		public class Font
		{
			/// <summary>
			/// Names passed as font to Create; _Init loads the texture from tex/font/ plus this
			/// name.
			/// </summary>
			public const string Font1 = "font1";
			public const string Font2 = "font2";
			public const string Font3 = "font3";
			public const string Font4 = "font4";
		}

		public void OnDestroy()
		{
			
		}
	}
}
