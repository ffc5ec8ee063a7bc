/*
 * Shows one mine location as a SpriteRenderer whose sprite comes by name from the nearest parent
 * NativeSpriteHolder. The view hides its holder while the context carries no view data and
 * rebuilds sprite and position whenever that data changes.
 */
using Assets.Views.Base.Common.Misc.Managing;
using Assets.Views.Base.Common.Misc;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls.MainScene.Map;



using UnityEngine;
using Assets.ViewModel.Controls.MainScene.Map;
using Assets.Views.Base.Controls.MainScene.Map.Controls;

namespace Assets.Views.NGUI.Controls.MainScene.Map.Mines
{
  public class GlobalMapLocationView : GlobalMapItemView<GlobalMapLocationContext>
  {
    public SpriteRenderer Image;

    protected NativeSpriteHolder SpriteHolder;

    public override SpriteRenderer ImageRenderer
    {
      get { return Image; }
    }

    public override Vector2 ImageSize
    {
      // Falls back to the default sector size when no Image is assigned.
      get { return Image ? Image.sprite.rect.size : GlobalMapUtils.DefaultSectorSizeVec2; }
    }

    protected override void Bind()
    {
      if (SpriteHolder == null)
      {
        // The parent holder is looked up once and reused on later binds.
        SpriteHolder = gameObject.GetComponentInParent<NativeSpriteHolder>();
      }

      Context.View.OnChange += ViewOnChange;
      ViewOnChange();
    }

    private void ViewOnChange()
    {
      if (Context.View.Value == null)
      {
        Holder.SetActive(false);
        return;
      }

      Holder.SetActive(true);
      UpdateSprite();
      UpdatePosition(Context.Position);
    }

    protected virtual void UpdateSprite()
    {
      // Level is parsed as an integer and throws if it is not one; only Biochips use it to choose
      // the sprite.
      var spriteName = GlobalMapUtils.GetMineLocationSpriteName(Context.View.Value.Kind, int.Parse(Context.View.Value.Level), Context.IsDynamicMine);

      Image.sprite = SpriteHolder.GetSprite(spriteName);
    }

    protected override void Unbind()
    {
      Context.View.OnChange -= ViewOnChange;
    }

    protected override void ApplyOffset(MapPosStruct pos)
    {
      var sprite = Image.sprite;
      // The jitter uses the actual sprite rect, not the default sector size.
      SetOffset(pos, (int)sprite.rect.width, (int)sprite.rect.height);
    }

    protected override void ImageClickHandlerOnClickEvent()
    {
      base.ImageClickHandlerOnClickEvent();
      if (Context == null)
      {
        return;
      }

      CallbackToggle();
      // Opens the menu first, then scrolls to the location using the holder's local position.
      Controller.MoveScrollViewToPos(Context.Position, Holder.transform.localPosition, null);
    }

    protected void CallbackToggle()
    {
      if (Context != null)
        Context.OpenMenu();
    }
  }
}
