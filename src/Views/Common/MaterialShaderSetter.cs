/*
 * Applies a configured shader and a list of property values to a material one frame after the
 * component starts. Start is a coroutine that waits one frame and stops if no material is
 * assigned. It swaps the shader only when a name is given and Shader.Find returns one, then writes
 * each entry of DefaultPropertiesValues through the material setter that matches the entry's type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Views.Common
{
    public class MaterialShaderSetter : MonoBehaviour
    {
        public enum PropertyType
        {
            Color,
            Float,
            Int,
            Vector
        }

        [Serializable]
        public class ShaderSetterProperty
        {
            public string PropertyName;
            public PropertyType Type;
            /// <summary>
            /// Holds the value for every type. Float and Int read only x, and Int truncates, so 2.9
            /// becomes 2. Vector uses all four parts, and Color maps x, y, z, w to r, g, b, a.
            /// </summary>
            public Vector4 Value;
            /// <summary>
            /// When set, the Color value is divided by 255, so (255, 128, 0, 255) becomes about (1,
            /// 0.5, 0, 1).
            /// </summary>
            public bool IsColorByte;
        }


        public Material Material;
        public string ShaderName;

        public List<ShaderSetterProperty> DefaultPropertiesValues = new List<ShaderSetterProperty>();

        private IEnumerator Start()
        {
            yield return null;
            if (!Material)
            {
                yield break;
            }

            if (!string.IsNullOrEmpty(ShaderName))
            {
                var newShader = Shader.Find(ShaderName);
                if (newShader)
                {
                    // The shader is changed on the Material object itself, so every renderer using
                    // that same material sees the change.
                    Material.shader = newShader;
                }
            }

            foreach (var item in DefaultPropertiesValues)
            {
                switch (item.Type)
                {
                    case PropertyType.Color:
                        Material.SetColor(item.PropertyName, (Color)(item.IsColorByte ? item.Value / 255f : item.Value));
                        break;
                    case PropertyType.Float:
                        Material.SetFloat(item.PropertyName, item.Value.x);
                        break;
                    case PropertyType.Int:
                        Material.SetInt(item.PropertyName, (int)item.Value.x);
                        break;
                    case PropertyType.Vector:
                        Material.SetVector(item.PropertyName, item.Value);
                        break;
                    default:
                        // Reached only for a Type value outside the four enum members, and it
                        // stops the remaining entries from being applied.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
