/*
 * Presents three dragon resource amounts and dragon points, each as its own ResourceContext, and
 * derives an IsFree flag. Set writes the amounts and marks each as affordable or not. Every value
 * change calls OnValuesChanged, which recomputes IsFree from the resources and points stored by
 * the last Set. IsHideEmpty passes one hide setting to all four amounts.
 */
using Assets.Model.Base.Gameplay.Dragon;
using Assets.Model.Base.Gameplay.Dragon.Data;
using Assets.ViewModel.Base.Common.Contextes;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Base.Controls;
using Assets.ViewModel.Controls;

namespace Assets.ViewModel.Base.Forms.Dragon
{
    public class DragonResourcesContext : SimpleContext
    {
        /// <summary>
        /// Kept from the last Set so that OnValuesChanged can work out IsFree.
        /// </summary>
        private DragonResources _resources;
        private double? _dragonPoints;
        public readonly ResourceContext Jade = new ResourceContext(true);
        public readonly ResourceContext Ruby = new ResourceContext(true);
        public readonly ResourceContext Opal = new ResourceContext(true);
        public readonly ResourceContext DragonPoints = new ResourceContext(true);
        public readonly BoolProperty IsFree = new BoolProperty();

        private bool _isHideEmpty = true;

        /// <summary>
        /// The setter copies the value to all four resource contexts.
        /// </summary>
        public bool IsHideEmpty
        {
            get { return _isHideEmpty; }
            set
            {
                _isHideEmpty = value;
                Jade.IsHideEmpty = _isHideEmpty;
                Ruby.IsHideEmpty = _isHideEmpty;
                Opal.IsHideEmpty = _isHideEmpty;
                DragonPoints.IsHideEmpty = _isHideEmpty;
            }
        }

        /// <summary>
        /// The group counts as visible as long as any one of its four amounts is visible.
        /// </summary>
        public bool IsVisible
        {
            get { return Jade.IsVisible || Ruby.IsVisible || Opal.IsVisible || DragonPoints.IsVisible; }
        }

        public DragonResourcesContext()
        {
            // Subscribing in the constructor means any value change, including those made by Set,
            // recomputes IsFree.
            Jade.Value.OnChange += OnValuesChanged;
            Ruby.Value.OnChange += OnValuesChanged;
            Opal.Value.OnChange += OnValuesChanged;
            DragonPoints.Value.OnChange += OnValuesChanged;
        }

        /// <summary>
        /// The third SetValue argument says whether an amount is affordable, which holds when its
        /// missing amount is zero or less. Without missingResources all three are marked
        /// affordable; a missing jade of 6 marks jade as not affordable.
        /// </summary>
        public void Set(DragonResources resources, string postValue = "",
                        DragonResources missingResources = null, double dragonPoints = 0, double missingDragonPoints = 0)
        {
            // Stored before the SetValue calls, because those raise OnChange, and OnValuesChanged
            // reads these fields.
            _resources = resources;
            _dragonPoints = dragonPoints;

            // A null resource set shows zero for all three amounts.
            if (resources == null)
            {
                Jade.SetValue(0, postValue, true);
                Ruby.SetValue(0, postValue, true);
                Opal.SetValue(0, postValue, true);
            }
            else if (missingResources == null)
            {
                Jade.SetValue(resources.Jade, postValue, true);
                Ruby.SetValue(resources.Ruby, postValue, true);
                Opal.SetValue(resources.Opal, postValue, true);
            }
            else
            {
                Jade.SetValue(resources.Jade, postValue, missingResources.Jade <= 0);
                Ruby.SetValue(resources.Ruby, postValue, missingResources.Ruby <= 0);
                Opal.SetValue(resources.Opal, postValue, missingResources.Opal <= 0);
                DragonPoints.SetValue(dragonPoints, postValue, missingDragonPoints <= 0);
            }
            // Dragon points are set in every branch, with affordability taken from
            // missingDragonPoints.
            DragonPoints.SetValue(dragonPoints, postValue, missingDragonPoints <= 0);
        }

        private void OnValuesChanged()
        {
            // IsFree is true when the resources are absent or the absolute value of GetAny is near
            // zero, and the dragon points are zero. Set always assigns _dragonPoints, so the
            // HasValue check only matters before the first Set.
            IsFree.Set((_resources == null || Views.Base.Common.Misc.MathHelper.IsZero(System.Math.Abs(_resources.GetAny())))
                       && (!_dragonPoints.HasValue || Views.Base.Common.Misc.MathHelper.IsZero(System.Math.Abs(_dragonPoints.Value))));
        }
    }
}
