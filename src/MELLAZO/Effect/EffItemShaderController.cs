using UnityEngine;

namespace MELLAZO.Effect
{
public class EffItemShaderController : MonoBehaviour
{
	/// <summary>
	/// The color.
	/// </summary>
	public Color Color;

	private Material _Material;			// The material.
	private int _ColorId;				// The color identifier.
	public Color AddColor;				// The add color.

	void Start()
	{
		_Material = GetComponent<Renderer>().material;
		_ColorId = Shader.PropertyToID("_Color");
	}

	void Update()
	{
		// The colors multiply per channel, e.g. (1,0.5,0.5,1) * (0.5,1,1,1) = (0.5,0.5,0.5,1).
		_Material.SetColor(_ColorId, Color * AddColor);
	}
}
}
