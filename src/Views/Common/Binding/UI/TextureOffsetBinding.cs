/*
 * Copies a bound Rect property into the uvRect of the UITexture on the same object, and each of
 * the four components can be held at the texture's current value. Bind finds the property by Path
 * and subscribes OnChange, and OnChange rebuilds the rect before calling the base handler.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Common.Binding.Core.Helpers;
using Assets.Views.Common.Binding.Core;
using UnityEngine;
using Assets.ViewModel.Common.Contextes.Core;

namespace Assets.Views.Common.Binding.UI
{
    [AddComponentMenu("Braredex/Bindings/Texture Offset Binding")]
	[RequireComponent(typeof(UITexture))]
	[System.Serializable]
	public class TextureOffsetBinding : NguiBinding
	{
		/// <summary>
		/// When set, the current texture value for that component is kept instead of the bound one.
		/// </summary>
		public bool IgnoreX;
		public bool IgnoreY;
		public bool IgnoreWidth;
		public bool IgnoreHeight;

		protected UITexture Texture;
		protected Property<Rect> UvRect;

		protected override void Bind()
		{
			Texture = GetComponent<UITexture>();
			if(Texture == null) 
				throw new System.NullReferenceException("Texture is not found");
			
			var basic = FindProperty(Path);
			// A missing property at Path leaves the binding inactive, but a property that is not a
			// Rect throws.
			if(basic == null) return;

			if (!basic.TryGetProperty(out UvRect))
				throw new System.NullReferenceException("Property is not found");

			basic.OnChange += OnChange;
		}

		protected override void Unbind()
		{
			this.Unsubscribe(ref UvRect);
		} 

		protected override void OnChange()
		{
			if(UvRect == null) return;
			Texture.uvRect = new Rect(
				IgnoreX ? Texture.uvRect.x : UvRect.Value.x,
				IgnoreY ? Texture.uvRect.y : UvRect.Value.y,
				IgnoreWidth ? Texture.uvRect.width : UvRect.Value.width,
				IgnoreHeight ? Texture.uvRect.height : UvRect.Value.height
				);
			base.OnChange();
		}
	}
}
