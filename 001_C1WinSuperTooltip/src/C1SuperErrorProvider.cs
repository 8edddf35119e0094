namespace C1.Win.SuperTooltip
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    using C1.Win.SuperTooltip.Localization;
    using C1.Win.Themes.Shared;

    /// <summary>
    /// Represents a component that provides user interface for indicating that a control on form has an error
    /// associated with it.
    /// </summary>
    [LicenseProvider(typeof(C1SuperTooltipLicenseProvider))]
    [Designer(typeof(C1SuperErrorProviderDesigner))]
    [ToolboxItemFilter("System.Windows.Forms")]
    [ToolboxItem(true)]
    [C1Description("EP.C1SuperErrorProvider", "Represents a component that provides user interface for indicating that a control on form has an error associated with it.")]
    [ToolboxBitmap(typeof(C1SuperErrorProvider), "C1SuperErrorProvider.png")]
    [ComplexBindingProperties("DataSource", "DataMember")]
    [ProvideProperty("Error", typeof(Control))]
    [ProvideProperty("IconAlignment", typeof(Control))]
    [ProvideProperty("IconPadding", typeof(Control))]
    public partial class C1SuperErrorProvider : Component, IExtenderProvider, ISupportInitialize, IC1ThemeControl
    {
        //--------------------------------------------------------------------------
        #region ** fields

        private const int DEFAULT_BLINKCOUNT = 5;
        private const int DEFAULT_BLINKRATE = 250;
        [ThreadStatic]
        private static Icon _sDefaultIcon;

        private C1SuperTooltip _toolTip;
        private ContainerControl _parentControl;
        private ArrayList _errorList;
        private object _dataSource;
        private string _dataMember = string.Empty;
        private BindingManagerBase _currencyManager;
        private Timer _blinkTimer;
        private int _blinkCount;
        private int _blinkRate;
        private ErrorBlinkStyle _blinkStyle;
        private Icon _icon;
        private Image _iconImage;
        private Image _defaultImage;
        private Image _hotImage;
        private object _tag;
        private bool _initializing;
        private bool _updateNeeded;
        private bool _updatingBindings;
        private bool _blinkFlag;
        private bool _antiphased = true;
        private bool _nextIconAntiphased;
        #endregion


        /// <summary>
        /// Lazily loads the shared error icon with double-checked locking. The backing field is
        /// ThreadStatic, so each thread ends up with its own instance and the lock only guards the
        /// first load on that thread.
        /// </summary>
        static private Icon _DefaultIcon
        {
            get
            {
                if (_sDefaultIcon == null)
                {
                    lock (typeof(C1SuperErrorProvider))
                    {
                        if(_sDefaultIcon == null)
                        {
                            _sDefaultIcon = new Icon(typeof(C1SuperErrorProvider), "Error.ico");
                        }
                    }
                }
                return _sDefaultIcon;
            }
        }


        internal bool BlinkingFlag
        {
            get { return _blinkFlag; }
            set { _blinkFlag = value; }
        }

        /// <summary>
        /// Image fallback order: the hot image (only when hot), then Image, then the bitmap made
        /// from Icon. _iconImage is always set from the constructor onward, so the result is never
        /// null.
        /// </summary>
        internal Image GetIconImage(bool hot)
        {
            Image iconImage = null;
            if (hot) iconImage = _hotImage;
            if (iconImage == null) iconImage = _defaultImage;
            if (iconImage == null) iconImage = _iconImage;
            return iconImage;
        }

        /// <summary>
        /// Flips the flag on each call and returns the new value. Successive icons shown therefore
        /// alternate true/false, which is the input for antiphased blinking.
        /// </summary>
        internal bool ToggleNextIconAntiphased()
        {
            return (_nextIconAntiphased = !_nextIconAntiphased);
        }

        #region ** constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="C1SuperErrorProvider"/> class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public C1SuperErrorProvider()
        {
            C1SuperTooltipLicenseProvider.GetLicense(GetType());

            _errorList = new ArrayList();
            _blinkCount = DEFAULT_BLINKCOUNT;
            _blinkRate = DEFAULT_BLINKRATE;
            _blinkStyle = ErrorBlinkStyle.BlinkIfDifferentError;
            _icon = _DefaultIcon;
            // _iconImage is owned by this component and is disposed in Dispose and whenever Icon
            // is replaced.
            _iconImage = _icon.ToBitmap();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="C1SuperErrorProvider"/> class.
        /// </summary>
        /// <param name="container">The <see cref="IContainer"/> that contains this component.</param>
        public C1SuperErrorProvider(IContainer container) : this()
        {
            container.Add(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="C1SuperErrorProvider"/> class.
        /// </summary>
        /// <param name="parentControl">The parent control, usually a form, that contains the data-bound controls.</param>
        public C1SuperErrorProvider(ContainerControl parentControl) : this()
        {
            _parentControl = parentControl;
            parentControl.BindingContextChanged += new EventHandler(_OnParentBindingContextChanged);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="C1.Win.SuperTooltip.C1SuperErrorProvider"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to releases the unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_blinkTimer != null)
                {
                    _blinkTimer.Dispose();
                    _blinkTimer = null;
                }
                // Clear stops the timer and disposes every ErrorInfo, which detaches their control
                // event handlers. It runs before the currency manager is released.
                Clear();
                _ReleaseCurrencyManager(_currencyManager);
                _iconImage.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Occurs when the theme for the control is changed.
        /// </summary>
        /// <param name="newTheme">New theme applied to the control.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ThemeChanged(object newTheme)
        {
            if (newTheme == null)
            {
                return;
            }

            var theme = new C1Theme(newTheme);

            Image image = theme.GetImage("C1SuperTooltip\\C1SuperErrorProvider\\Image", null);
            Image hotImage = theme.GetImage("C1SuperTooltip\\C1SuperErrorProvider\\ImageHot", null);

            Image = image;
            ImageHot = hotImage;
        }

        #region ISupportInitialize interface implementation

        /// <summary>
        /// Implements System.ComponentModel.ISupportInitialize interface.
        /// </summary>
        public void BeginInit()
        {
            _initializing = true;
        }

        /// <summary>
        /// Implements System.ComponentModel.ISupportInitialize interface.
        /// </summary>
        public void EndInit()
        {
            // If the data source is itself still initializing, finishing is deferred until the
            // source raises Initialized, so the binding is not built against a half-initialized
            // source.
            ISupportInitializeNotification initNotification = _dataSource as ISupportInitializeNotification;
            if (initNotification != null && !initNotification.IsInitialized)
            {
                initNotification.Initialized += new EventHandler(_OnSelfInitialized);
            }
            else
            {
                _FinishInitialization();
            }
        }

        #endregion

        //--------------------------------------------------------------------------
        #region IExtenderProvider members

        bool IExtenderProvider.CanExtend(object extendee)
        {
            // Forms and ToolStrips are excluded because the icon window is added to the extended
            // control's parent.
            return extendee is Control
                && !(extendee is Form) && !(extendee is ToolStrip);
        }

        /// <summary>
        /// Gets the string displayed as error description next to the specified control.
        /// </summary>
        /// <param name="control">The control to get error description for.</param>
        /// <returns>String or <see cref="String.Empty"/>.</returns>
        [DefaultValue("")]
        [Editor(typeof(MultilineTextEditor), typeof(UITypeEditor))]
        [Localizable(true)]
        public string GetError(Control control)
        {
            ErrorInfo e = _GetErrorInfo(control);
            if (e != null) return e.Error;
            return string.Empty;
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
		public void ShowAboutBox()
		{
			C1SuperTooltipLicenseProvider.ShowAbout(GetType());
		}

        /// <summary>
        /// Sets the string displayed as error description next to the specified control.
        /// </summary>
        /// <param name="control">The control to set error description for.</param>
        /// <param name="value">The string to display.</param>
        public void SetError(Control control, string value)
        {
            _EnsureErrorInfo(control).Error = value;
        }

        /// <summary>
        /// Gets the alignment of the error icon next to the specified control.
        /// </summary>
        /// <param name="control">The control to get error alignment for.</param>
        /// <returns>
        /// <see cref="ErrorIconAlignment.MiddleRight"/> or the value set by <see cref="C1.Win.SuperTooltip.C1SuperErrorProvider.SetIconAlignment"/>.
        /// </returns>
        [DefaultValue(ErrorIconAlignment.MiddleRight)]
        [Localizable(true)]
        public ErrorIconAlignment GetIconAlignment(Control control)
        {
            ErrorInfo e = _GetErrorInfo(control);
            if (e != null) return e.IconAlignment;
            return ErrorIconAlignment.MiddleRight;
        }

        /// <summary>
        /// Sets the alignment of the error icon next to the specified control.
        /// </summary>
        /// <remarks>
        /// The icon initially appears unaligned relative to the control, located ("padded") by some distance (made zero by default) from the default alignment.  
        /// You can adjust this distance (in pixels) using the <see cref="C1.Win.SuperTooltip.C1SuperErrorProvider.SetIconPadding"/> method.
        /// </remarks>
        /// <param name="control">Control to set error alignment for.</param>
        /// <param name="value">New error alignment value.</param>
        public void SetIconAlignment(Control control, ErrorIconAlignment value)
        {
            _EnsureErrorInfo(control).IconAlignment = value;
        }

        /// <summary>
        /// Gets the distance (in pixels) between the icon of the specified control (an icon of an invalid control) and the alignment
        /// specified by the <see cref="C1.Win.SuperTooltip.C1SuperErrorProvider.GetIconAlignment"/> method.
        /// </summary>
        /// <param name="control">Control to get error icon padding for.</param>
        /// <returns>
        /// Padding value (0 by default) or the value set by <see cref="C1.Win.SuperTooltip.C1SuperErrorProvider.SetIconPadding"/>.
        /// </returns>
        [DefaultValue(0)]
        [Localizable(true)]
        public int GetIconPadding(Control control)
        {
            ErrorInfo e = _GetErrorInfo(control);
            if (e != null) return e.IconPadding;
            return 0;
        }

        /// <summary>
        /// Sets the distance (in pixels) between the icon of the specified control (an icon of an invalid control) and the alignment
        /// specified by the <see cref="C1.Win.SuperTooltip.C1SuperErrorProvider.SetIconAlignment"/> method.
        /// </summary>
        /// <param name="control">Control to set error icon padding for.</param>
        /// <param name="padding">New icon padding value (in pixels).</param>
        public void SetIconPadding(Control control, int padding)
        {
            _EnsureErrorInfo(control).IconPadding = padding;
        }

        #endregion

        /// <summary>
        /// Gets or sets the site of the component.
        /// </summary>
        /// <value>The <see cref="ISite"/> object for the component.</value>
        /// <remarks>
        /// The <see cref="P:System.ComponentModel.Component.Site"/> object is typically not filled until the component has been added to the container, that is,
        /// the <see cref="M:System.ComponentModel.IContainer.Add"/> method has been called.
        /// </remarks>
        public override ISite Site
        {
            set
            {
                base.Site = value;

                if (value != null)
                {
                    // This provider component has been dropped on a form
                    System.ComponentModel.Design.IDesignerHost host = value.GetService(typeof(System.ComponentModel.Design.IDesignerHost)) as System.ComponentModel.Design.IDesignerHost;
                    if (host != null)
                    {
                        IComponent rootComponent = host.RootComponent;
                        if (rootComponent is ContainerControl)
                        {
                            this.ContainerControl = (ContainerControl)rootComponent;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the parent control, usually a form, that contains the data-bound controls.
        /// </summary>
        [C1Category("Data")]
        [C1Description("EP.ContainerControl", "The parent control, usually the form, that contains the data-bound controls.")]
        [DefaultValue(null)]
        public ContainerControl ContainerControl
        {
            get { return _parentControl; }
            set
            {
                // Changing the container moves the BindingContextChanged subscription and forces a
                // rebind, because the binding manager comes from the container's BindingContext.
                if (!ReferenceEquals(_parentControl, value))
                {
                    if (_parentControl != null)
                    {
                        _parentControl.BindingContextChanged -= new EventHandler(_OnParentBindingContextChanged);
                    }
                    _parentControl = value;
                    if (_parentControl != null)
                    {
                        _parentControl.BindingContextChanged += new EventHandler(_OnParentBindingContextChanged);
                    }
                    _SetDataConnection(DataSource, DataMember, true);
                }
            }
        }

        /// <summary>
        /// Gets or sets the associated <see cref="C1SuperTooltip"/> component displaying the error description text.
        /// </summary>
        [C1Category("Appearance")]
        [C1Description("EP.ToolTip", "The associated C1SuperTooltip component displaying the error description text.")]
        [TypeConverter(typeof(VisualStyleComponentConverter))]
        [DefaultValue(null)]
        public C1SuperTooltip ToolTip
        {
            get { return _toolTip; }
            set
            {
                C1SuperTooltip oldValue = _toolTip;
                if (!ReferenceEquals(oldValue, value))
                {
                    if (oldValue != null)
                    {
                        oldValue.Popup -= new PopupEventHandler(_OnToolTipPopup);
                    }
                    _toolTip = value;
                    if (value != null)
                    {
                        _toolTip.Popup += new PopupEventHandler(_OnToolTipPopup);
                    }

                    // Moves the tooltip registration of every visible error icon from the old
                    // tooltip to the new one.
                    foreach (ErrorInfo ei in _errorList)
                    {
                        if (ei.Error.Length > 0 && ei.IconWnd != null)
                        {
                            if (oldValue != null)
                            {
                                oldValue.SetToolTip(ei.IconWnd, null);
                            }
                            if (value != null)
                            {
                                value.SetToolTip(ei.IconWnd, ei.Error);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the source of data to bind errors against.
        /// </summary>
        [C1Category("Data")]
        [C1Description("EP.DataSource", "Specifies the source of data to bind errors against.")]
        [AttributeProvider(typeof(IListSource))]
        [DefaultValue(null)]
        public object DataSource
        {
            get { return _dataSource; }
            set
            {
                // Probes the new source with the current DataMember. If the BindingContext rejects
                // the pair, the member is reset to empty instead of letting the exception escape.
                // The probe result is not kept, so _SetDataConnection still releases the
                // previous manager.
                if (_parentControl != null && value != null && !string.IsNullOrEmpty(_dataMember))
                {
                    // verify that 'value' is a valid connection 
                    try
                    {
                        BindingManagerBase probe = _parentControl.BindingContext[value, _dataMember];
                    }
                    catch (ArgumentException)
                    {
                        _dataMember = "";
                    }
                }
                _SetDataConnection(value, _dataMember, false);
            }
        }

        /// <summary>
        /// Gets or sets the sub-list of data from the <see cref="C1.Win.SuperTooltip.C1SuperErrorProvider.DataSource"/> to bind errors against.
        /// </summary>
        [C1Category("Data")]
        [C1Description("EP.DataMember", "Specifies the sub-list of data from the DataSource to bind errors against.")]
        [Editor("System.Windows.Forms.Design.DataMemberListEditor, System.Design", typeof(UITypeEditor))]
        [DefaultValue("")]
        public string DataMember
        {
            get { return _dataMember; }
            set
            {
                if (value == null) value = string.Empty;
                _SetDataConnection(DataSource, value, false);
            }
        }

        /// <summary>
        /// Gets or sets the icon used to represent the error.
        /// </summary>
        [C1Category("Appearance")]
        [C1Description("EP.Icon", "The icon used to indicate an error (if Image is not specified).")]
        [Localizable(true)]
        public Icon Icon
        {
            get { return _icon; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                if (!ReferenceEquals(_icon, value))
                {
                    // setting Icon property invalidates any Image you may have set earlier
                    _iconImage.Dispose();
                    _icon = value;

                    // Scales the icon to 16x16 before converting it to a bitmap. The temporary
                    // Icon is disposed right away.
                    Icon scaledIcon = new Icon(value, 16, 16);
                    _iconImage = scaledIcon.ToBitmap();
                    scaledIcon.Dispose();

                    // Only redraw when no Image overrides the icon, because otherwise the visible
                    // image is unchanged.
                    if (_defaultImage == null)
                    {
                        _UpdateImage(false);
                    }
                }
            }
        }

        public void UpdateBinding()
        {
            _OnCurrentChanged(_currencyManager, EventArgs.Empty);
        }

        protected bool ShouldSerializeIcon()
        {
            // The icon is serialized only when it is not the shared default instance. ResetIcon
            // restores that instance.
            return !ReferenceEquals(Icon, _DefaultIcon);
        }

        protected void ResetIcon()
        {
            Icon = _DefaultIcon;
        }

        /// <summary>
        /// Gets or sets the small image (usually 16x16) used to represent the error instead of the <see cref="C1.Win.SuperTooltip.C1SuperErrorProvider.Icon"/> property.
        /// </summary>
        [C1Category("Appearance")]
        [C1Description("EP.Image", "The small image (usually 16x16) used to indicate an error instead of the Icon.")]
        [Localizable(true)]
        [DefaultValue(null)]
        public Image Image
        {
            get { return _defaultImage; }
            set
            {
                if (!ReferenceEquals(_defaultImage, value))
                {
                    _defaultImage = value;
                    _UpdateImage(false);
                }
            }


        }

        /// <summary>
        /// Gets or sets the small image (usually 16x16) used to represent the error when the mouse hovers over the error icon.
        /// </summary>
        [C1Category("Appearance")]
        [C1Description("EP.ImageHot", "The image that appears next to a control when the mouse hovers over the error icon.")]
        [Localizable(true)]
        [DefaultValue(null)]
        public Image ImageHot
        {
            get { return _hotImage; }
            set { _hotImage = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the error icons should blink in different time.
        /// </summary>
        [C1Category("Behavior")]
        [C1Description("EP.Antiphased", "Indicates whether the error icon should blink in different phase for various controls.")]
        [DefaultValue(true)]
        public bool Antiphased
        {
            get { return _antiphased; }
            set { _antiphased = value; }
        }

        /// <summary>
        /// Gets or sets the number of icon blinks when a new error text is set.
        /// </summary>
        [C1Category("Behavior")]
        [C1Description("EP.BlinkCount", "The number of icon blinks when a new error text is set for the control.")]
        [DefaultValue(DEFAULT_BLINKCOUNT)]
        public int BlinkCount
        {
            get { return _blinkCount; }
            set
            {
                if (value <= 0) throw new ArgumentOutOfRangeException("BlinkCount", value, DesignStrings.Errors.BadBlinkCount);
                _blinkCount = value;
            }
        }

        /// <summary>
        /// Gets or sets the rate at which the error icon blinks (milliseconds).
        /// </summary>
        [C1Category("Behavior")]
        [C1Description("EP.BlinkRate", "The rate in milliseconds at which the error icon blinks.")]
        [DefaultValue(DEFAULT_BLINKRATE)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public int BlinkRate
        {
            get { return _blinkRate; }
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException("BlinkRate", value, DesignStrings.Errors.BadBlinkRate);
                if (_blinkRate != value)
                {
                    _blinkRate = value;
                    // A rate of 0 means no blinking: BlinkStyle also reports NeverBlink whenever
                    // the rate is 0. Otherwise a running timer picks up the new interval
                    // immediately.
                    if (_blinkRate == 0)
                    {
                        BlinkStyle = ErrorBlinkStyle.NeverBlink;
                    }
                    else if (_blinkTimer != null && _blinkTimer.Enabled)
                    {
                        _blinkTimer.Interval = value;
                    }
                    else if (_blinkStyle == ErrorBlinkStyle.AlwaysBlink)
                    {
                        // AlwaysBlink asked for while the rate was 0 starts blinking now.
                        _EnsureTimerStart();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the error icon blinks when an error is displayed.
        /// </summary>
        [C1Category("Behavior")]
        [C1Description("EP.BlinkStyle", "Controls whether the error icon blinks when an error is set.")]
        [DefaultValue(ErrorBlinkStyle.BlinkIfDifferentError)]
        public ErrorBlinkStyle BlinkStyle
        {
            get
            {
                if (_blinkRate == 0)
                {
                    return ErrorBlinkStyle.NeverBlink;
                }
                else
                {
                    return _blinkStyle;
                }
            }
            set
            {
                ErrorBlinkStyle oldStyle = _blinkStyle;
                if (oldStyle != value)
                {
                    _blinkStyle = value;
                    if (value == ErrorBlinkStyle.AlwaysBlink)
                    {
                        // Start from "off" state to make blink phases in all errors the same
                        _blinkFlag = true;
                        // Starts the continuous blink timer. Leaving AlwaysBlink stops it, and
                        // _EnsureTimerStop also redraws the icons in their steady state.
                        if (_blinkRate > 0)
                        {
                            _EnsureTimerStart();
                        }
                    }
                    else if (oldStyle == ErrorBlinkStyle.AlwaysBlink)
                    {
                        _EnsureTimerStop();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets user-defined data associated with the C1SuperErrorProvider component.
        /// </summary>
        [Localizable(false)]
        [C1Category("Data")]
        [C1Description("EP.Tag", "Used-defined data associated with the component.")]
        [Bindable(true)]
        [TypeConverter(typeof(StringConverter))]
        [DefaultValue(null)]
        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        #region ** events

        /// <summary>
        /// Occurs when the error icon is clicked by the mouse.
        /// </summary>
        [C1Category("Action")]
        [C1Description("EP.IconClick", "Occurs when the error icon is clicked by the mouse.")]
        public event IconClickEventHandler IconClick;
        /// <summary>
        /// Raises the <see cref="C1.Win.SuperTooltip.C1SuperErrorProvider.IconClick"/> event.
        /// </summary>
        /// <param name="e">A <see cref="IconClickEventArgs"/> that contains the event data.</param>
        /// <remarks>
        /// When overriding <see cref="OnIconClick(C1.Win.SuperTooltip.IconClickEventArgs)"/> in a derived class, be sure to call the 
        /// base class's <see cref="OnIconClick(C1.Win.SuperTooltip.IconClickEventArgs)"/> method so that registered delegates receive the event.
        /// </remarks>

        protected virtual void OnIconClick(IconClickEventArgs e)
        {
            if (IconClick != null)
            {
                IconClick(this, e);
            }
        }

        /// <summary>
        /// Occurs when the error icon is clicked two or more times.
        /// </summary>
        [C1Category("Action")]
        [C1Description("EP.IconDoubleClick", "Occurs when the error icon is clicked two or more times.")]
        public event IconClickEventHandler IconDoubleClick;
        /// <summary>
        /// Raises the <see cref="C1.Win.SuperTooltip.C1SuperErrorProvider.IconDoubleClick"/> event.
        /// </summary>
        /// <param name="e">A <see cref="IconClickEventArgs"/> that contains the event data.</param>
        /// <remarks>
        /// When overriding <see cref="OnIconDoubleClick(C1.Win.SuperTooltip.IconClickEventArgs)"/> in a derived class, be sure to call the 
        /// base class's <see cref="OnIconDoubleClick(C1.Win.SuperTooltip.IconClickEventArgs)"/> method so that registered delegates receive the event.
        /// </remarks>

        protected virtual void OnIconDoubleClick(IconClickEventArgs e)
        {
            if (IconDoubleClick != null)
            {
                IconDoubleClick(this, e);
            }
        }

        #endregion

        #region ** methods

		/// <summary>
		/// Sets up the control DataSource. 
		/// </summary>
		/// <param name="newDataSource">The new data source.</param>
		/// <param name="newDataMember">The new data member.</param>
		public void BindToDataAndErrors(object newDataSource, string newDataMember)
        {
            _SetDataConnection(newDataSource, newDataMember, false);
        }

        /// <summary>
        /// Clears the data bindings for this error provider.
        /// </summary>
        /// <remarks>
        /// All errors are set to <see cref="String.Empty"/> and all error icons are hidden.
        /// </remarks>
        public void Clear()
        {
            _EnsureTimerStop();
            foreach (ErrorInfo ei in _errorList)
            {
                ei.Dispose();
            }
            _errorList.Clear();
        }

        #endregion

        #region ** event handlers

        private void _OnSelfInitialized(object sender, EventArgs e)
        {
            ISupportInitializeNotification initNotification = DataSource as ISupportInitializeNotification;
            if (initNotification != null)
            {
                initNotification.Initialized -= new EventHandler(_OnSelfInitialized);
            }
            _FinishInitialization();
        }

        private void _RefreshData(object sender, CollectionChangeEventArgs e)
        {
            _OnCurrentChanged(_currencyManager, e);
        }

        private void _OnBindingComplete(object sender, BindingCompleteEventArgs e)
        {
            Binding binding = e.Binding;
            if (binding != null && binding.Control != null)
            {
                SetError(binding.Control,
                    e.ErrorText == null ? string.Empty : e.ErrorText);
            }
        }

        private void _OnCurrentChanged(object sender, EventArgs e)
        {
            // Nothing to read with no manager or an empty list. Errors are only pulled when the
            // current item implements IDataErrorInfo.
            if (_currencyManager == null || _currencyManager.Count == 0) return;
            IDataErrorInfo err = _currencyManager.Current as IDataErrorInfo;
            if (err != null)
            {
                // Cancels any running per-error blink, so refreshed errors restart their count in
                // ShowError.
                foreach (ErrorInfo ei in _errorList)
                {
                    ei.BlinkCount = 0;
                }

                // group bindings by control
                BindingsCollection bindings = _currencyManager.Bindings;
                int bindingsCount = bindings.Count;
                Hashtable groups = new Hashtable(bindingsCount);
                // A control bound to several fields gets one message, with the fields' errors
                // joined by CRLF. For example, fields A="x" and B="y" on one textbox give
                // "x\r\ny". An empty first error is replaced by the next one rather than joined.
                for (int i = 0; i < bindingsCount; i++)
                {
                    Binding binding = bindings[i];
                    Control ctrl = binding.Control;
                    if (ctrl != null)
                    {
                        string error = err[binding.BindingMemberInfo.BindingField];
                        if (error == null) error = string.Empty;
                        string oldError = string.Empty;
                        if (groups.Contains(ctrl))
                        {
                            oldError = (string)groups[ctrl];
                        }

                        if (oldError.Length == 0)
                        {
                            oldError = error;
                        }
                        else
                        {
                            oldError = oldError + "\r\n" + error;
                        }

                        groups[ctrl] = oldError;
                    }
                }
                foreach (DictionaryEntry de in groups)
                {
                    SetError((Control)de.Key, (string)de.Value);
                }
            }
        }

        private void _OnItemChanged(object sender, ItemChangedEventArgs e)
        {
            BindingsCollection bindings = _currencyManager.Bindings;
            int bindingsCount = bindings.Count;
            // Index -1 with an empty list means the list was reset to empty, so every bound
            // control's error is cleared.
            if (e.Index == -1 && _currencyManager.Count == 0)
            {
                for (int i = 0; i < bindingsCount; i++)
                {
                    if (bindings[i].Control != null)
                    {
                        SetError(bindings[i].Control, string.Empty);
                    }
                }
                return;
            }
            _OnCurrentChanged(sender, e);
        }

        private void _OnParentBindingContextChanged(object sender, EventArgs e)
        {
            // A new binding context on the parent control yields
            // a new data binding manager.  Rebuild our connection
            // in this case.
            _SetDataConnection(DataSource, DataMember, true);
        }

        private void _OnBlinkTimerTick(object sender, EventArgs e)
        {
            if (_blinkTimer != null)
            {
                // Outside AlwaysBlink the timer runs only while some error still has blink ticks
                // left. It stops on the tick where all counts reach 0, and that final tick still
                // redraws.
                if (BlinkStyle != ErrorBlinkStyle.AlwaysBlink)
                {
                    // Stop the timer when all individual blink counts are over
                    ArrayList errorList = _errorList;
                    int errorCount = errorList.Count;
                    bool stopTimer = true;
                    for (int i = 0; i < errorCount; i++)
                    {
                        if (((ErrorInfo)errorList[i]).BlinkCount > 0)
                        {
                            stopTimer = false;
                            break;
                        }
                    }
                    if (stopTimer)
                    {
                        _blinkTimer.Stop();
                    }
                }

                _UpdateImage(true);
                // The shared flag toggles every tick. In AlwaysBlink mode it sets each icon's
                // phase.
                _blinkFlag = !_blinkFlag;
            }
        }

        private void _OnToolTipPopup(object sender, PopupEventArgs e)
        {
            Control control = e.Control;
            foreach (ErrorInfo info in _errorList)
            {
                // Marks the error whose icon opened the tooltip, so in BlinkIfDifferentError mode
                // its blinking stops.
                if (info.IconWnd == control)
                {
                    info.IsToolTipped = true;
                    break;
                }
            }
        }

        #endregion

        #region ** binding implementation

        private void _FinishInitialization()
        {
            _initializing = false;
            if (_updateNeeded)
            {
                _updateNeeded = false;
                _SetDataConnection(DataSource, DataMember, true);
            }
        }

        // works out the current source of data based on what the user sets
        // the DataSource & DataMember to.
        private void _SetDataConnection(object newDataSource, string newDataMember, bool force)
        {
            // Re-entrancy guard. Setting the data source can raise binding events that would call
            // back in here.
            if (!_updatingBindings)
            {
                _updatingBindings = true;
                try
                {
                    if (((!ReferenceEquals(_dataSource, newDataSource)) || (_dataMember != newDataMember)) || force)
                    {
                        _dataSource = newDataSource;
                        _dataMember = newDataMember;
                        // During BeginInit/EndInit only the new values are stored. The connection
                        // is built in _FinishInitialization.
                        if (_initializing)
                        {
                            _updateNeeded = true;
                            return;
                        }

                        // change the source
                        _ReleaseCurrencyManager(_currencyManager);
                        if (_parentControl != null && _dataSource != null && _parentControl.BindingContext != null)
                        {
                            _currencyManager = _parentControl.BindingContext[_dataSource, _dataMember];
                        }
                        else
                        {
                            _currencyManager = null;
                        }
                        _BindToCurrencyManager(_currencyManager);
                    }
                }
                finally
                {
                    _updatingBindings = false;
                }
            }
        }

        private void _BindToCurrencyManager(BindingManagerBase bindingManager)
        {
            if (bindingManager != null)
            {
                bindingManager.CurrentChanged += new EventHandler(this._OnCurrentChanged);
                bindingManager.BindingComplete += new BindingCompleteEventHandler(this._OnBindingComplete);

                CurrencyManager cm = bindingManager as CurrencyManager;
                if (cm != null)
                {
                    cm.ItemChanged += new ItemChangedEventHandler(this._OnItemChanged);
                    cm.Bindings.CollectionChanged += new CollectionChangeEventHandler(this._RefreshData);
                }

                // Force update of current errors.
                _OnCurrentChanged(_currencyManager, EventArgs.Empty);
            }
        }

        private void _ReleaseCurrencyManager(BindingManagerBase bindingManager)
        {
            if (bindingManager != null)
            {
                bindingManager.CurrentChanged -= new EventHandler(this._OnCurrentChanged);
                bindingManager.BindingComplete -= new BindingCompleteEventHandler(this._OnBindingComplete);

                CurrencyManager cm = bindingManager as CurrencyManager;
                if (cm != null)
                {
                    cm.ItemChanged -= new ItemChangedEventHandler(this._OnItemChanged);
                    cm.Bindings.CollectionChanged -= new CollectionChangeEventHandler(this._RefreshData);
                }
            }
        }
        #endregion


        #region ** C1SuperErrorProvider functionality

        internal void _EnsureTimerStart()
        {
            if (_blinkTimer == null)
            {
                _blinkTimer = new Timer();
                _blinkTimer.Tick += new EventHandler(_OnBlinkTimerTick);
            }
            // Only sets the interval when starting, so a running timer keeps its phase.
            if (!_blinkTimer.Enabled)
            {
                _blinkTimer.Interval = this._blinkRate;
                _blinkTimer.Enabled = true;
            }
        }

        internal void _EnsureTimerStop()
        {
            if (_blinkTimer != null && _blinkTimer.Enabled)
            {
                _blinkTimer.Enabled = false;
                _UpdateImage(false);
            }
        }

        internal void _UpdateImage(bool increment)
        {
            foreach (ErrorInfo info in _errorList)
            {
                info.InvalidateIcon(increment);
            }
        }

        private ErrorInfo _GetErrorInfo(Control control)
        {
            if (control != null)
            {
                int ignored = 0;
                return _Find(control, control.GetHashCode(), out ignored);
            }
            return null;
        }

        /// <summary>
        /// Creates the ErrorInfo for a control on first use and inserts it at the sorted position
        /// returned by _Find, which the binary search depends on. Throws on a null control, while
        /// _GetErrorInfo returns null instead.
        /// </summary>
        private ErrorInfo _EnsureErrorInfo(Control control)
        {
            if (control == null) throw new ArgumentNullException("control");
            // The hash is taken once and stored in the ErrorInfo, so lookups and removal use the
            // same value that fixed the entry's sort position.
            int hash = control.GetHashCode();
            int index = 0;
            ErrorInfo result = _Find(control, hash, out index);
            if (result == null)
            {
                result = new ErrorInfo(this, control, hash);
                _errorList.Insert(index, result);
            }
            return result;
        }

        // Binary search
        private ErrorInfo _Find(Control control, int hash, out int position)
        {
            ArrayList errorList = _errorList;
            int count = errorList.Count;
            ErrorInfo found = null;
            int min = 0;
            int max = count - 1;
            while (min <= max)
            {
                int mid = (min + max) >> 1;
                found = (ErrorInfo)errorList[mid];
                if (hash < found.Hash)
                {
                    max = mid - 1;
                }
                else if (hash > found.Hash)
                {
                    min = mid + 1;
                }
                else
                {
                    min = mid;
                    break;
                }
            }


            // Reached only after a hash match, because the break leaves min <= max. An empty list
            // or a miss ends with min > max and skips to the insertion index.
            if (min <= max)
            {
                // Lookup in neighbouring (colliding) entries
                //
                max = min + 1;
                // Walks left from the matching entry through entries with the same hash. The
                // bounds check has to come before the read so index -1 is never read.
                do
                {
                    if (ReferenceEquals(found.Control, control))
                    {
                        position = min;
                        return found;
                    }
                    if (--min < 0) break;
                    found = (ErrorInfo)errorList[min];
                }
                while (found.Hash == hash);  // Order of checks is important, must have min-- in between!

                // Then walks right from the slot after the first match until the hash changes.
                while (max < count)
                {
                    found = (ErrorInfo)errorList[max];
                    if (found.Hash != hash) break;
                    if (ReferenceEquals(found.Control, control))
                    {
                        position = max;
                        return found;
                    }
                    ++max;
                }

                // Not found; fixup the index
                min = max;
            }

            position = min;
            return null;
        }

        /// <summary>
        /// Removes the specified error info from the list of errors.
        /// </summary>
        internal void _RemoveErrorInfo(ErrorInfo info)
        {
            int index = 0;
            if (_Find(info.Control, info.Hash, out index) != null)
            {
                _errorList.RemoveAt(index);
            }
        }

        #endregion
    }


}
