/*
 * Groups several small Unity components. Two are static registries that let code find a color list
 * or a unit animation group by an enum type. The others attach a WizardActiveElement to a widget
 * when the wizard points at it. WizardActiveElement subscribes to the wizard UI manager and shows
 * its Helper widget when its step is reported. After a frame wait it opens the wizard popup over
 * its widget, using the bound click command as the popup's callback. TechTreeElementWizardHelper
 * and WizardListItemHelper create these elements in Bind and destroy them in Unbind.
 */
using System.Collections.Generic;
using System.Globalization;

using Assets.Views.Common.Binding.Commands;
using Assets.Views.Common.Binding.Core;
using Assets.ViewModel;
using Assets.ViewModel.Common.Contextes.Core;
using Assets.ViewModel.Controls.Wizard;
using Assets.Views.Controls.Wizard;
using Assets.Views.Popups;

using UnityEngine;
using Assets.Views.Base.Controls.Wizard;

namespace Assets.Views.Controls.Helpers
{
    /// <summary>
    /// Класс чтобы содержать цвет текста ресурса.
    /// </summary>
    public class GlobalColorsLst : MonoBehaviour
    {
        public enum ColorsListType
        {
            ResourcesText,
        }

        public ColorsListType Type;
        public List<Color> Colors;

        /// <summary>
        /// Each instance registers itself in Awake, and a later instance of the same type replaces
        /// the earlier one. OnDestroy removes whatever entry has that type.
        /// </summary>
        private static readonly Dictionary<ColorsListType, GlobalColorsLst> _items = new Dictionary<ColorsListType, GlobalColorsLst>();
        /// <summary>
        /// Returns null when no instance of that type is registered.
        /// </summary>
        public static List<Color> GetColors(ColorsListType type)
        {
            GlobalColorsLst gcl;
            return _items.TryGetValue(type, out gcl) ? gcl.Colors : null;
        }

        protected void Awake()
        {
            _items[Type] = this;
        }

        protected void OnDestroy()
        {
            _items.Remove(Type);
        }

        /// <summary>
        /// Writes red, green and blue as two uppercase hex digits each and drops alpha; for
        /// example, (255, 128, 0) gives "FF8000".
        /// </summary>
        public static string ColorToHex(Color32 color)
        {
            var hex = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
            return hex;
        }

        /// <summary>
        /// Expects at least six hex digits with no leading '#', and the alpha is always 255.
        /// Shorter input makes Substring throw, and non-hex characters make byte.Parse throw.
        /// </summary>
        public static Color HexToColor(string hex)
        {
            var r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
            var g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
            var b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
            return new Color32(r, g, b, 255);
        }
    }
    
    public class QuestListItemControlsProvider : MonoBehaviour
    {
        public UIWidget RewardButton;
    }

    /// <summary>
    /// Adds a WizardActiveElement for the TechTree step to Item when a wizard is active and the
    /// wizard utilities accept the bound tech id, and opens its popup at once.
    /// </summary>
    public class TechTreeElementWizardHelper : NguiBinding
    {
        public UIWidget Item;

        private WizardActiveElement _itemWizardActiveElement;

        private Property<int> _techId;

        #region Overrides of NguiBinding
        /// <summary>
        /// Метод привязанный к Start
        /// </summary>
        protected override void Bind()
        {
            // Bind adds nothing when no wizard is active, the bound property is missing or Item is
            // unset.
            if (!AppViewModel.MainScene.Context.Wizard.HasAnActiveWizard)
                return;
            _techId = FindProperty<int>(Path);

            if(_techId == null || Item == null)
                return;

            if (AppViewModel.MainScene.Context.Wizard.Utils.CheckWizardTechId(_techId.Value))
            {
                _itemWizardActiveElement = Item.gameObject.AddComponent<WizardActiveElement>();

                if (_itemWizardActiveElement == null)
                    return;

                _itemWizardActiveElement.Widget = Item;
                _itemWizardActiveElement.Step = WizardStep.TechTree;
                _itemWizardActiveElement.SetWizardPopupState();
            }
        }

        /// <summary>
        /// отвязанный от OnDestroy
        /// </summary>
        protected override void Unbind()
        {
            _techId = null;
            // Unbind destroys only the component it added and leaves Item in place.
            if (_itemWizardActiveElement != null)
                Destroy(_itemWizardActiveElement);
        }
        #endregion
    }

    /// <summary>
    /// Static registry of unit id lists per animation type, filled in Awake and cleared in
    /// OnDestroy in the same way as GlobalColorsLst.
    /// </summary>
    internal class UnitAnimationsGroups : MonoBehaviour
    {
        #region Nested types

        public enum AnimationTypeList
        {
			/// <summary>
			/// Разведка
			/// </summary>
            Recon,

			/// <summary>
			/// копейщички
			/// </summary>
			Pikeman,

			/// <summary>
			///конница
			/// </summary>
			Cavalry,

			/// <summary>
			/// Лич
			/// </summary>
			Lich,

			/// <summary>
			/// дракон
			/// </summary>
            Dragon,

			/// <summary>
			/// Карты
			/// </summary>
            TradeCar
        }

        #endregion

        #region Properties

        public static readonly Dictionary<AnimationTypeList, UnitAnimationsGroups> Groups = new Dictionary<AnimationTypeList, UnitAnimationsGroups>();

        public AnimationTypeList Type;
        public List<int> Ids = new List<int>(1);

        #endregion

        #region Class override

        protected void Awake()
        {
            Groups[Type] = this;
        }

        protected void OnDestroy()
        {
            Groups.Remove(Type);
        }

        #endregion
    }

    /// <summary>
    /// Подсветка основного элемента визарда
    /// </summary>
    public class WizardActiveElement : MonoBehaviour
    {
        /// <summary>
        /// EventHoldOn yields this many frames before opening the popup; with 1 the popup opens on
        /// the next frame.
        /// </summary>
        public const int WaitFrames = 1;
        public UIWidget Helper;
        public UIWidget Widget;  

        /// <summary>
        /// Текущий стэп
        /// </summary>
        public WizardStep Step;  
        /// <summary>
        /// Бинденг
        /// </summary>
        public NguiOnClickBinding CommadBinding;
        /// <summary>
        /// Бинденг события клика для вешивания на кнопку
        /// </summary>
        public IUIClick UiClick; 

        /// <summary>
        /// Click handler of the bound command, handed to the popup as its external callback. It
        /// keeps its previous value when SetCallback receives null.
        /// </summary>
        private System.Action _callback;
       
        /// <summary>
        /// The manager this element is subscribed to. Null means not subscribed, and
        /// CheckActiveElementChangedState then does nothing.
        /// </summary>
        private WizardUImanager _currentWizardUi;

        #region Implementation of MonoBehaviour

        protected void Awake()
        {
            // The OnInitialized handler is added here but removed in OnDisable, so after a disable
            // and enable the element depends on OnEnable's own subscription.
            AppViewModel.MainScene.Context.Wizard.OnInitialized += OnWizardInitialized;
        }

        private void OnWizardInitialized()
        {
            Subscribe();
            CheckActiveElementChangedState();
        }

        /// <summary>
        /// Подписка на событие изменения состояния активности в мениджере
        /// </summary>
        private void Subscribe()
        {
             // Unsubscribing first keeps the handler from being attached twice when both OnEnable
             // and OnWizardInitialized subscribe.
             Unsubscribe();
            _currentWizardUi = AppViewModel.MainScene.Context.Wizard.UImanager;
                                       
            if (_currentWizardUi != null)
            {
                _currentWizardUi.OnStepActiveElementChanged += CheckActiveElementChangedState;
            }
        }

        /// <summary>
        /// отписка
        /// </summary>
        private void Unsubscribe()
        {
            if (_currentWizardUi != null)
            {
                _currentWizardUi.OnStepActiveElementChanged -= CheckActiveElementChangedState;    
                _currentWizardUi = null;
            }
        }

        protected void OnEnable()
        {
            if (_currentWizardUi == null)
            {
                Subscribe();
            }

            // Each enable reapplies CommadBinding, replacing any command given earlier through
            // SetCallback.
            SetCallback(CommadBinding);
            CheckActiveElementChangedState();
        }

        protected void OnDisable()
        {
            Unsubscribe();
            AppViewModel.MainScene.Context.Wizard.OnInitialized -= OnWizardInitialized;
        }

        /// <summary>
        /// включился/выключился элемент
        /// </summary>
        private void CheckActiveElementChangedState()
        {
            if (_currentWizardUi == null)
            {
                return;
            }

            // The bool returned for this Step shows or hides Helper, and when it is true it starts
            // the delayed popup.
            var state = _currentWizardUi.GetLastStep(Step);

            if (Helper != null)
            {
                Helper.gameObject.SetActive(state);
            }

            if (state)
            {
                StartCoroutine(EventHoldOn());
            }
        }

        /// <summary>
        /// Внешний вызов для добавления команды на элемент
        /// </summary>
        /// <param name="command"></param>
        public void SetCallback(NguiOnClickBinding command)
        {
            UiClick = command;

            if (UiClick != null)
                _callback = UiClick.Click;
        }

        /// <summary>
        /// Ждем кадр пока обновится геометрия 
        /// </summary>
        private System.Collections.IEnumerator EventHoldOn()
        {
            var frames = WaitFrames;

            while (frames > 0)
            {
                frames--;
                yield return null;
            }

            // The popup is skipped if the element was unsubscribed during the wait.
            if (_currentWizardUi != null)
            {
                SetWizardPopupState();
            }
        }
        #endregion

        /// <summary>
        /// Смена состояния в активные шаги  визарда
        /// </summary>
        public void SetWizardPopupState()
        {
            // When subscribed, this Step is removed from the manager first. When not subscribed,
            // as when the helpers call this right after AddComponent, the popup still opens.
            if (_currentWizardUi != null)
            {
                _currentWizardUi.RemoveLastStep(Step);
            }

            WizardPopup.TryOpen(new WizardActiveElementHelper
                                    {
                                        SelectionPosition = transform.position,
                                        SelectionAreaParent = Widget,
                                        Scale = 1,
                                        ExternalCallback = _callback
                                    });
        }
    }

    /// <summary>
    /// Помощник для установки подсветки на нужную кнопку(Отправить ресы/Меню)
    /// </summary>
    public class WizardListItemHelper : NguiBinding
    {
        public NguiOnClickBinding CommadMenuBinding;
        public NguiOnClickBinding CommadSendBinding;
        public UIWidget MenuButton;
        public UIWidget SendResourcesButton;
        private WizardActiveElement _menuWizardActiveelement;
        private WizardActiveElement _sendWizardActiveelement;
        private Property<int> _index;

		#region Overrides of NguiBinding
		/// <summary>
		/// Метод привязанный к Start
		/// </summary>
		protected override void Bind()
		{
			// выполняется в начале визарда только для подсвеченого игрока, потом для всех на этом элементе
            if (AppViewModel.MainScene.Context.Wizard.Utils.SendResourcesUnitWizardActive)
			{
				// Only the list item whose bound index equals the active wizard's ItemIndex gets
				// the highlight components.
				_index = FindProperty<int>(Path);

				if (_index == null || (int)_index != AppViewModel.MainScene.Context.Wizard.ActiveWizard.ItemIndex)
					return;

				// Первая стрелка - меню
				_menuWizardActiveelement = MenuButton.gameObject.AddComponent<WizardActiveElement>();
				_menuWizardActiveelement.Widget = MenuButton;
				_menuWizardActiveelement.Step = WizardStep.AllianceMember;
				_menuWizardActiveelement.SetCallback(CommadMenuBinding);
				// Вторая стрелка - Отправить ресурсы
				_sendWizardActiveelement = SendResourcesButton.gameObject.AddComponent<WizardActiveElement>();
				_sendWizardActiveelement.Widget = SendResourcesButton;
				_sendWizardActiveelement.Step = WizardStep.AllianceMemberSend;
				// Only the menu element opens its popup here. The send element has no callback set
				// and relies on its step-change check to open.
				_menuWizardActiveelement.SetWizardPopupState();
			}
		}

		/// <summary>
		/// отвязанный фм OnDestroy
		/// </summary>
		protected override void Unbind()
		{
			// Unbind destroys both added components and leaves the buttons in place.
			Destroy(_menuWizardActiveelement);
            Destroy(_sendWizardActiveelement);    
		}
		#endregion
	}
}
