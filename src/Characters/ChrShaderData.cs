/*
 * Pairs a shader name with a colour in one value; as a struct it is copied on assignment.
 */
using UnityEngine;

namespace Characters
{
    public struct ChrShaderData
    {
        public string ShaderName;
        public Color Color;

        public ChrShaderData(string shaderName, Color color)
        {
            ShaderName = shaderName;
            Color = color;
        }
    }
}
