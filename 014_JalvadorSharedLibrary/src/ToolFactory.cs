using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.Xml;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// An abstract class that creates tools. Tools can be defined by type and perhaps by additional parameter.
    /// The signature of constructor for the tool is as follows:
    ///  (SomeTool param)
    /// </summary>
    public abstract class ToolFactoryBase : FactoryBase, IToolFactory
    {
        protected const string _toolNamePrefix = @"tool_";

        private ToolPositionSettings _defaultPosition;

        private ConnectionState _requiredState;

        protected abstract void CheckToolName(string toolName);

        public abstract bool IsSupported(string toolName);

        public abstract IToolControl CreateInstance(string toolName);


        public ToolFactoryBase(ToolPositionSettings defaultPosition, ConnectionState requiredState)
        {
            CanOpenOnLayoutRestore = true;
            _defaultPosition = defaultPosition;
            _requiredState = requiredState;
            // Filled by subclasses before registration. Each entry is evaluated once for every
            // main window that opens.
            this.UIFactory = new Dictionary<object, System.Func<object>>();
        }


        public static bool IsToolControlName(string name)
        {
            // Throws on a null name.
            return (name.StartsWith(_toolNamePrefix));
        }

        public static string MakeToolControlName(string name)
        {
            // Idempotent: "Foo" and "tool_Foo" both give "tool_Foo".
            if (IsToolControlName(name))
                return name;
            else
                return _toolNamePrefix + name;
        }


        public bool IsDriveTool { get; set; }

        public bool CanOpenOnLayoutRestore { get; set; }

        public virtual ConnectionState GetRequiredState(string toolName)
        {
            CheckToolName(toolName);
            return _requiredState;
        }

        public virtual ToolPositionSettings GetDefaultPositionCopy(string toolName)
        {
            CheckToolName(toolName);
            // A shallow copy, so reference-type members of the default may still be shared with
            // tools.
            return _defaultPosition.ShallowCopy();
        }


        #region Factory

        protected override void OnRegister()
        {
            IApplication app = MPSingletons.App;
            app.ToolFactoryRegistry.RegisterFactory(this);
            // whenever a main window opens, the content UI for this tool factory gets installed ...
            app.InstallComponent("App.MainWindowOpen",
                                 this.GetHashCode().ToString(),
                                 new MainWindowOpenDelegate(InstallUIForMainWindow));
        }

        protected override void OnUnregister()
        {
            IApplication app = MPSingletons.App;
            // Uninstall signal for main window open event
            app.UninstallComponent("App.MainWindowOpen",
                                   this.GetHashCode().ToString());
            app.ToolFactoryRegistry.UnregisterFactory(this);
        }

        /// <summary>
        /// Provide ContextUI dictionary for the opened window.
        /// </summary>
        private void InstallUIForMainWindow(IMainWindow mw, bool opened)
        {
            if (opened)
            {
                // Keys are typed object, but this loop casts each to string, so a non-string key
                // throws here.
                foreach (string contextType in UIFactory.Keys)
                {
                    System.Func<object> func = UIFactory[contextType];
                    mw.InstallComponent(contextType, null, func());
                }
            }
        }

        #endregion

        /// <summary>
        /// Holds mapping between context strings and a functions that return the context menu,
        /// tool bar contents or anything else that is related to a contxt.
        /// </summary>
        public Dictionary<object, System.Func<object>> UIFactory { get; private set; }
    }



    /// <summary>
    /// An abstract class that creates tools identified by a single tool name.
    /// </summary>
    public abstract class ToolFactory : ToolFactoryBase
    {
        private readonly string _toolName;

        protected ToolFactory(string toolName, ToolPositionSettings defaultPosition, ConnectionState requiredState)
            : base(defaultPosition, requiredState)
        {
            // A factory for type "Foo" owns exactly the name "tool_Foo". Every tool name it
            // accepts must match it character for character.
            _toolName = MakeToolControlName(toolName);
        }

        protected override void CheckToolName(string toolName)
        {
            if (string.IsNullOrEmpty(toolName))
                throw new ArgumentException(Jalvador.SharedLibrary.Properties.Localizable.StrNullOrEmptyToolName, "toolName");
            if (toolName != _toolName)
                throw new ApplicationException(String.Format(Jalvador.SharedLibrary.Properties.Localizable.StrInvalidToolName_0_InContextOf_1_, toolName, this.GetType().Name));
        }

        public string CreateToolName()
        {
            return _toolName;
        }

        public override bool IsSupported(string toolName)
        {
            return (toolName == _toolName);
        }
    }


    /// <summary>
    /// A generic class that can be used to register custom made tools without no other constructor parameters
    /// </summary>
    /// <typeparam name="TControl"></typeparam>
    public class ToolFactory<TControl> : ToolFactory
        where TControl : IToolControl, new()
    {
        public ToolFactory(ToolPositionSettings defaultPosition)
            : this(defaultPosition, ConnectionState.ToolMode)
        { }

        public ToolFactory(ToolPositionSettings defaultPosition, ConnectionState requiredState)
            : base(typeof(TControl).Name, defaultPosition, requiredState)
        { }

        public override IToolControl CreateInstance(string toolName)
        {
            CheckToolName(toolName);

            return new TControl();
        }
    }


    /// <summary>
    /// A generic class that can be used to register custom made tools with one constructor parameter
    /// </summary>
    /// <typeparam name="TControl"></typeparam>
    /// <typeparam name="TParam"></typeparam>
    public class ToolFactoryWithParam<TControl, TParam> : ToolFactoryBase
    {
        private static readonly ConstructorInfo _construtorControl;

        /// <summary>
        /// Static constructor
        /// </summary>
        static ToolFactoryWithParam()
        {
            // Checked once per closed generic type. If TControl has no constructor taking a single
            // TParam, the type initializer fails, and every use of this factory type throws
            // TypeInitializationException.
            _construtorControl = typeof(TControl).GetConstructor(new Type[] { typeof(TParam) });
            if (_construtorControl == null)
                throw new ApplicationException(Jalvador.SharedLibrary.Properties.Localizable.StrIncorrectControlTypeForToolFactory);
        }

        public ToolFactoryWithParam(ToolPositionSettings defaultPosition)
            : this(defaultPosition, ConnectionState.ToolMode)
        { }

        protected readonly string _toolNameBase;
        private TypeConverter _converterParam = TypeDescriptor.GetConverter(typeof(TParam));

        public ToolFactoryWithParam(ToolPositionSettings defaultPosition, ConnectionState requiredState)
            : base(defaultPosition, requiredState)
        {
            _toolNameBase = MakeToolControlName(typeof(TControl).Name);
        }
        
        public virtual string CreateRefName(TParam param)
        {
            string paramString = _converterParam.ConvertToString(null, System.Globalization.CultureInfo.InvariantCulture, param);
            // The "_" separator keeps the name XML-safe even when the parameter string starts with
            // a digit, e.g. for an int parameter 5, "tool_Foo" becomes "tool_Foo" + encoded "_5".
            string encodedParamString = XmlConvert.EncodeLocalName("_" + paramString);
            return _toolNameBase + encodedParamString;
        }

        /// <summary>
        /// Retrieve the TParam object. If this is not our reference return an error message, otherwise null.
        /// </summary>
        /// <param name="toolName"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        protected virtual string ParseToolName(string toolName, out TParam param)
        {
            if (string.IsNullOrEmpty(toolName))
                throw new ArgumentException(Jalvador.SharedLibrary.Properties.Localizable.StrNullOrEmptyToolName, "toolName");

            // The prefix and the "_" separator are compared, so a longer control type name that
            // merely shares the prefix does not match here.
            if (!toolName.StartsWith(_toolNameBase + "_"))
            {
                param = default(TParam);
                return Jalvador.SharedLibrary.Properties.Localizable.StrIncorrectToolNamePrefix;
            }

            string encodedParamString = toolName.Substring(_toolNameBase.Length);
            // Removes the "_" separator added by CreateRefName.
            string paramString = XmlConvert.DecodeName(encodedParamString.Substring(1));
            object o = _converterParam.ConvertFromString(null, System.Globalization.CultureInfo.InvariantCulture, paramString);
            if (!(o is TParam))
            {
                param = default(TParam);
                return Jalvador.SharedLibrary.Properties.Localizable.StrIncorrectToolNameSuffix;
            }

            param = (TParam)o;
            return null; /* OK */
        }

        protected override void CheckToolName(string toolName)
        {
            TParam param;
            string error = ParseToolName(toolName, out param);
            if (error != null)
                throw new ApplicationException(String.Format(Jalvador.SharedLibrary.Properties.Localizable.StrInvalidToolName_0_InContextOf_1_, toolName, this.GetType().Name));
        }

        public override IToolControl CreateInstance(string toolName)
        {
            // CheckToolName already throws on a bad name, so the null returns below are only a
            // second guard.
            CheckToolName(toolName);

            TParam param;
            string res = ParseToolName(toolName, out param);
            if (res != null)
                return null; // wrong tool name

            if (_construtorControl == null)
                return null;

            object o = _construtorControl.Invoke(new object[] { param });
            return (o as IToolControl);
        }

        /// <summary>
        /// Throws, rather than returning false, for a null or empty name, and whenever the
        /// parameter converter rejects the suffix.
        /// </summary>
        public override bool IsSupported(string toolName)
        {
            TParam param;
            return (ParseToolName(toolName, out param) == null);
        }
    }
}
