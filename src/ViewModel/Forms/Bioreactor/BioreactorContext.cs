/*
 * Drives the bioreactor form. It lists each timed conversion job as a ConvertationItemContext, and
 * it runs an immediate conversion of job type 100 whose size the player picks with a slider and a
 * numeric input. Refresh and SetInitDataToImmediateConvertation work out the selectable range from
 * the user's titanite, uranium and free biochip capacity, minus the biochips a running job will
 * still yield. The slider, the input and CurrentResourcesCount are linked through OnChange
 * handlers attached in Subscribe. Each chosen amount is rounded down to a multiple of SliderStep
 * before the cost in RequiredResources is rebuilt. OnImmediateGetClick asks for confirmation and
 * sends the start command with the amount given as a number of batches.
 */
using Assets.Model.Gameplay;
using Assets.Model.Gameplay.Common;
using Assets.Model.Gameplay.ResourcesConversion;
using Assets.Model.Gameplay.Static;
using Assets.Model.Gameplay.Static.Data;
using Assets.Model.Network.GameServer;
using Assets.ViewModel.Common.Contextes;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls;
using Assets.ViewModel.Popups;
using Assets.Model;
using Assets.Model.Common.Localization;
using Assets.ViewModel.Base;

namespace Assets.ViewModel.Forms.Bioreactor
{
    public class BioreactorContext : FormContext<BioreactorContext>
    {
        public readonly DoubleProperty BiochipsCounterTotal = new DoubleProperty();

        // input
        public readonly IntProperty InputSelectorValue = new IntProperty();
        /// <summary>
        /// MaxBiochipQuantity holds the rounded selectable maximum, while MinBiochipQuantity and
        /// its label are both set to MinVal.
        /// </summary>
        public readonly IntProperty MaxBiochipQuantity = new IntProperty();
        public readonly IntProperty MinBiochipQuantity = new IntProperty();
        public readonly IntProperty MinBiochipQuantityLabel = new IntProperty();
        public readonly IntProperty SliderStopValue = new IntProperty();

        // slider
        public readonly DoubleProperty SliderSelectorValue = new DoubleProperty();
        public readonly IntProperty ScrollSteps = new IntProperty();
        public readonly ResourcesContext RequiredResources = new ResourcesContext();
        public readonly BoolProperty ShowHelp = new BoolProperty();
        public readonly BoolProperty BiochipOverflowFlag = new BoolProperty();
        public readonly Collection<ConvertationItemContext> Items = new Collection<ConvertationItemContext>();

        /// <summary>
        /// MinVal is the smallest selectable amount and the step of the increase and decrease
        /// buttons, and SliderStep is the granularity GetRealSize rounds to; both start at 1000.
        /// </summary>
        protected int MinVal = 1000;
        protected int SliderStep = 1000;
        private int _currentResourcesCount;
        /// <summary>
        /// Conversion type 100, reloaded by each SetInitDataToImmediateConvertation; the cost
        /// formula and the confirm callback both divide by its titanite input.
        /// </summary>
        private ResourcesConversionJobType _immediateConvertationType;

        /// <summary>
        /// Cost of the current selection, rebuilt in place by the CurrentResourcesCount setter and
        /// handed to the confirmation popup.
        /// </summary>
        protected Resources BiochipCost = new Resources(0, 0, 0, 0, 0, 0);

        public BioreactorContext()
        {
        }

        /// <summary>
        /// Used to check does resources are enough to make convert  
        /// </summary>
        public int CurrentResourcesCount
        {
            get { return _currentResourcesCount; }
            set
            {
                // Rounds down first, so every derived value uses a multiple of SliderStep: 5400
                // becomes 5000, giving a titanite and uranium cost of 5000 each.
                _currentResourcesCount = GetRealSize(value);
                BiochipCost.Titanite = _currentResourcesCount;
                BiochipCost.Uranium = _currentResourcesCount;
                // Gold scales with the number of batches: with an input of 1000 titanite and 5
                // gold per batch, 5000 gives 5000 / 1000 * 5 = 25 gold.
                BiochipCost.GoldMoney = _currentResourcesCount / _immediateConvertationType.InResources.Titanite * _immediateConvertationType.InResources.GoldMoney;
                RequiredResources.Set(BiochipCost);
                // Once Subscribe has run, this set passes through SelectionInputChanged and
                // ChangeSelectedValue back into this setter; the value is already rounded, so the
                // re-entry computes the same cost.
                InputSelectorValue.Set(_currentResourcesCount);
            }
        }

        protected override void Initialize(UserReadContext user)
        {
            TitleText.SetLocalizedValue("forms-bioreactor-headerTitle");
            // Without conversion data the form shows only its title, because
            // SetInitDataToImmediateConvertation reads that data.
            if (StaticData.Current.ResourcesConversionData == null)
                return;

            SetInitDataToImmediateConvertation(user);

            var jobs = StaticData.Current.ResourcesConversionData.GetJobsWithTime();
            // Reverses the order GetJobsWithTime returns before the items are created.
            jobs.Reverse();
            foreach (var job in jobs)
                Items.Add(new ConvertationItemContext().Set(job));

            if (!AppModel.IsActive)
                MarkAsDirty();
        }

        protected override void Subscribe(UserReadContext user)
        {
            // Lets job changes reach this context, since a running job reserves biochip capacity
            // and changes the range.
            Subscriber.Enable(user.ResourcesConversion.ResourcesConversionJobChanged);

            InputSelectorValue.OnChange += SelectionInputChanged;
            SliderSelectorValue.OnChange += ChangeSelectedValue;
            MaxBiochipQuantity.OnChange += OnMaxQuantityChanged;
            SliderStopValue.OnChange += OnStopValueChanged;
        }

        protected override void OnEnabled()
        {
            ShowHelp.Set(false);
        }

        protected override void Refresh(UserReadContext user)
        {
            BiochipsCounterTotal.Set(user.Resources.Raw.Biochips);
            SetInitDataToImmediateConvertation(user);
        }

        private void SetInitDataToImmediateConvertation(UserReadContext user)
        {
            var currentBiochips = user.Resources.Raw.Biochips;
            var limitBiochips = user.Resources.ResourcesLimit.Biochips;

            _immediateConvertationType = StaticData.Current.ResourcesConversionData.GetType(100);
            // Lacking the input for even one batch also sets BiochipOverflowFlag, so the flag
            // covers both a shortage and full storage; the early return leaves the previous range
            // values in place.
            if (user.Resources.Raw.Titanite < _immediateConvertationType.InResources.Titanite ||
                user.Resources.Raw.Uranium < _immediateConvertationType.InResources.Uranium ||
                user.Resources.Raw.GoldMoney < _immediateConvertationType.InResources.GoldMoney)
            {
                BiochipOverflowFlag.Set(true);
                return;
            }
            // Free capacity below MinVal cannot hold a single step: a limit of 20000 with 19500
            // held leaves 500, which is below 1000.
            BiochipOverflowFlag.Set((limitBiochips - currentBiochips) < MinVal);
            if (BiochipOverflowFlag.Value)
                return;

            // Biochips that a running job will still deliver are reserved against the limit.
            double currentType = 0;
            if (user.ResourcesConversion != null && user.ResourcesConversion.CurrentJob != null)
            {
                var job = StaticData.Current.ResourcesConversionData.GetType(user.ResourcesConversion.CurrentJob.TypeId);
                currentType = job.OutResources.Biochips;
            }

            // Example: titanite 5400, uranium 7200, limit 20000, held 12000 and pending 2000 give
            // min 5400 and max 6000; the count becomes 5400 rounded to 5000, so the maximum is
            // 5000 and ScrollSteps is 5.
            double min = System.Math.Min(user.Resources.Raw.Titanite, user.Resources.Raw.Uranium);
            double max = limitBiochips - currentBiochips - currentType;
            CurrentResourcesCount = (int)System.Math.Min(min, max);
            MinBiochipQuantity.Set(MinVal);

            MinBiochipQuantityLabel.Set(MinVal);
            MaxBiochipQuantity.Set(CurrentResourcesCount);
            InputSelectorValue.Set(CurrentResourcesCount);
            SliderSelectorValue.Set(CurrentResourcesCount);
            ScrollSteps.Set(MaxBiochipQuantity.Value / MinVal);
        }

        #region Slider methods
        public void IncreaseSelectedQuantity()
        {
            double value = SliderSelectorValue.Value;
            // The cap is checked before MinVal is added.
            if (value >= MaxBiochipQuantity.Value)
                return;
            SliderSelectorValue.Set(value + MinVal);
            // The rounded slider value feeds CurrentResourcesCount, and a rounded 0 is ignored so
            // the cost is never reset to nothing.
            var count = (int)System.Math.Round(SliderSelectorValue.Value);
            if (count == 0)
                return;
            CurrentResourcesCount = count;
        }

        public void DecreaseSelectedQuantity()
        {
            double value = SliderSelectorValue.Value;
            // Only an empty range blocks the decrease; a result that rounds to 0 leaves
            // CurrentResourcesCount unchanged.
            if (MaxBiochipQuantity.Value == 0)
                return;
            SliderSelectorValue.Set(value - MinVal);
            var count = (int)System.Math.Round(SliderSelectorValue.Value);
            if (count == 0)
                return;
            CurrentResourcesCount = count;
        }
        #endregion

        #region Selector methods
        protected void SelectionInputChanged()
        {
            // Copies typed input to the slider, whose handler ChangeSelectedValue then applies it.
            SliderSelectorValue.Set(InputSelectorValue.Value);
        }

        protected virtual void ChangeSelectedValue()
        {
            // A stop value of 0 clears the input field.
            ZeroBorderReachCheck(SliderStopValue.Value);
            var count = (int)System.Math.Round(SliderSelectorValue.Value);
            if (count == 0)
                return;
            CurrentResourcesCount = count;
        }

        /// <summary>
        /// Truncates to a multiple of SliderStep; the remainder keeps the sign of the dividend, so
        /// negative values round toward zero, e.g. -1500 gives -1000.
        /// </summary>
        protected int GetRealSize(double value)
        {
            return (int)(value - value % SliderStep);
        }

        /// <summary>
        /// Empty hook that runs on each SliderStopValue change, for subclasses to override.
        /// </summary>
        protected virtual void OnStopValueChanged()
        {
        }

        protected void OnMaxQuantityChanged()
        {
            // A maximum of 0 means nothing can be converted, so the input is reset to 0.
            ZeroBorderReachCheck(MaxBiochipQuantity.Value);
        }

        private void ZeroBorderReachCheck(int value)
        {
            if (value != 0)
                return;
            InputSelectorValue.Set(0);
        }
        #endregion

        public void OnHelpClick()
        {
            // Toggles the help panel; OnEnabled hides it again each time the form opens.
            ShowHelp.Set(!ShowHelp);
        }

        public void OnImmediateGetClick()
        {
            // The popup shows BiochipCost as the price, and the callback reads the fields when the
            // player confirms, not when the popup opens.
            AppViewModel.Alerts.Open(PopupType.MissingGoldMoneyPopup,
                new MissingGoldMoneyContext.State
                {
                    MissingResources = BiochipCost,
                    Text = Localizer.Instance.Localize("forms-bioreactor-confirmation"),
                    ButtonText = string.Format("   {0}   ", Localizer.Instance.Localize("global-app_yes")),
                    ButtonText2 = string.Format("   {0}   ", Localizer.Instance.Localize("global-app_no")),
                    OnClick = () =>
                    {
                        // Rechecked at confirm time, because a Refresh in between may have set the
                        // flag or changed the amount.
                        if (_currentResourcesCount <= 0 || BiochipOverflowFlag.Value)
                            return;
                        // Converts the amount into batches: 5000 with 1000 titanite per batch
                        // sends a count of 5 for type 100.
                        double count = _currentResourcesCount / _immediateConvertationType.InResources.Titanite;
                        new StartResourceConversionJobCmd(100, (int)count).Execute();
                    }
                });
        }
    }
}
