/*
 * Drives AugmentationController's text-taking calls on a root object. Its child "cube" sits at (1,
 * 2, 3) and renders with a material "skin" whose _Color starts at (0.1, 0.2, 0.3, 0.4). Each row
 * passes one parameter string and then reads the result from a player pref, the cube's local
 * position or the material colour. Rows that must be rejected expect those starting values
 * unchanged.
 */
using System;
using EvviVan;
using UnityEngine;
using Xunit;

namespace App.Tests.Core
{
    // The override parameter text rules, through the AugmentationController calls that read them.
    [Collection("Engine")]
    public class ParsingTests : IDisposable
    {
        readonly GameObject _root = new GameObject("root");
        readonly GameObject _cube = new GameObject("cube");
        readonly AugmentationController _controller;
        readonly Material _skin = new Material(Shader.Declare("Test/Skin", "_Color")) { name = "skin" };

        public ParsingTests()
        {
            // Points the host folders at new, empty temporary directories, so no file from another
            // test is seen.
            Engine.FreshPaths();
            _cube.transform.SetParent(_root.transform, false);
            _cube.transform.localPosition = new Vector3(1, 2, 3);
            _cube.AddComponent<MeshRenderer>().sharedMaterial = _skin;
            // This colour is the baseline that the rejected colour rows, #12345 and (1, 2), expect
            // to read back unchanged.
            _skin.SetColor("_Color", new Color(0.1f, 0.2f, 0.3f, 0.4f));
            _controller = _root.AddComponent<AugmentationController>();
        }
        public void Dispose() { UnityEngine.Object.Destroy(_root); }

        [Theory]
        [InlineData("greeting, \"hello, world\"", "hello, world")]
        [InlineData("[\"greeting\", 'a (b, c)']", "a (b, c)")]
        [InlineData("greeting,   spaced  ", "spaced")]
        public void ParameterTextSplitsOnTopLevelCommas(string json, string value)
        {
            _controller.SetPlayerPrefString(json);
            Assert.Equal(value, PlayerPrefs.GetString("greeting"));
        }

        [Theory]
        [InlineData("cube, 9", 9f, 2f, 3f)]
        [InlineData("cube, (4, 5, 6)", 4f, 5f, 6f)]
        [InlineData("'cube', \"7 8 9\"", 7f, 8f, 9f)]
        [InlineData("cube, (1, x, 2)", 1f, 2f, 3f)]
        [InlineData("cube, (1, 2, 3, 4, 5)", 1f, 2f, 3f)]
        public void VectorTextSetsTheGivenComponents(string json, float x, float y, float z)
        {
            _controller.SetPosition(json);
            Assert.Equal(new Vector3(x, y, z), _cube.transform.localPosition);
        }

        [Theory]
        [InlineData("#FF000080", 1f, 0f, 0f, 0.502f)]
        [InlineData("#00FF00", 0f, 1f, 0f, 1f)]
        [InlineData("(0.5, 0.25, 1)", 0.5f, 0.25f, 1f, 0.4f)]
        [InlineData("(255, 0, 51, 255)", 1f, 0f, 0.2f, 1f)]
        [InlineData("#12345", 0.1f, 0.2f, 0.3f, 0.4f)]
        [InlineData("(1, 2)", 0.1f, 0.2f, 0.3f, 0.4f)]
        public void ColorTextReadsHexOrComponents(string value, float r, float g, float b, float a)
        {
            _controller.SetMaterialColorParameter("skin, _Color, " + value);
            Color c = _skin.GetColor("_Color");
            Assert.Equal(new[] { r, g, b, a }, new[] { c.r, c.g, c.b, c.a }, new Tol());
        }

        /// <summary>
        /// Counts two floats as equal within 0.001. GetHashCode returns one constant, so floats
        /// that compare equal never disagree on hash.
        /// </summary>
        class Tol : System.Collections.Generic.IEqualityComparer<float>
        {
            public bool Equals(float a, float b) { return Math.Abs(a - b) < 1e-3f; }
            public int GetHashCode(float f) { return 0; }
        }
    }
}
