// Replacement for QFramework's architecture core (QFramework): Architecture<T>, the model /
// system / utility / command / query interfaces, their Abstract* bases and the ICan* rules with
// the extension methods (this.GetModel<T>(), this.SendCommand(...), ...). Written from src/'s calls.
using System;
using System.Collections.Generic;

namespace QFramework
{
    public interface IArchitecture
    {
        T GetModel<T>() where T : class, IModel;
        T GetSystem<T>() where T : class, ISystem;
        T GetUtility<T>() where T : class, IUtility;
        void SendCommand<T>(T command) where T : ICommand;
        TResult SendQuery<TResult>(IQuery<TResult> query);
        void SendEvent<T>() where T : new();
        void SendEvent<T>(T e);
        IUnRegister RegisterEvent<T>(Action<T> onEvent);
    }

    /// <summary>
    /// One instance per T, built on first use of Interface: Init registers everything, then every
    /// model is initialised, then every system, so an OnInit may reach anything registered.
    /// </summary>
    public abstract class Architecture<T> : IArchitecture where T : Architecture<T>, new()
    {
        private static T _instance;
        private bool _initialised;
        private readonly Dictionary<Type, object> _container = new Dictionary<Type, object>();
        private readonly List<IModel> _models = new List<IModel>();
        private readonly List<ISystem> _systems = new List<ISystem>();
        private readonly TypeEventSystem _events = new TypeEventSystem();

        public static IArchitecture Interface
        {
            get
            {
                if (_instance == null) Build();
                return _instance;
            }
        }

        /// <summary>
        /// No OnRegisterPatch hook runs between Init and the model initialisation in this stub,
        /// unlike QFramework, which invokes that static hook on the new architecture at that point.
        /// </summary>
        private static void Build()
        {
            // Set before Init so anything reaching Interface during initialisation gets this one.
            _instance = new T();
            _instance.Init();
            foreach (var model in _instance._models.ToArray()) model.Init();
            foreach (var system in _instance._systems.ToArray()) system.Init();
            _instance._initialised = true;
        }

        protected abstract void Init();

        public void RegisterModel<TModel>(TModel model) where TModel : IModel
        {
            model.SetArchitecture(this);
            _container[typeof(TModel)] = model;
            // Registering a second model of the same type replaces the first in the container but
            // keeps both in this list, so Build calls Init on both; QFramework initialises only
            // the instances its container still holds.
            _models.Add(model);
            if (_initialised) model.Init();
        }

        public void RegisterSystem<TSystem>(TSystem system) where TSystem : ISystem
        {
            system.SetArchitecture(this);
            _container[typeof(TSystem)] = system;
            _systems.Add(system);
            if (_initialised) system.Init();
        }

        public void RegisterUtility<TUtility>(TUtility utility) where TUtility : IUtility
        {
            _container[typeof(TUtility)] = utility;
        }

        private TItem Get<TItem>() where TItem : class
        {
            return _container.TryGetValue(typeof(TItem), out var item) ? (TItem)item : null;
        }

        public TModel GetModel<TModel>() where TModel : class, IModel => Get<TModel>();
        public TSystem GetSystem<TSystem>() where TSystem : class, ISystem => Get<TSystem>();
        public TUtility GetUtility<TUtility>() where TUtility : class, IUtility => Get<TUtility>();

        public void SendCommand<TCommand>(TCommand command) where TCommand : ICommand
        {
            command.SetArchitecture(this);
            command.Execute();
        }

        public TResult SendQuery<TResult>(IQuery<TResult> query)
        {
            query.SetArchitecture(this);
            return query.Do();
        }

        public void SendEvent<TEvent>() where TEvent : new() => _events.Send<TEvent>();
        public void SendEvent<TEvent>(TEvent e) => _events.Send(e);
        public IUnRegister RegisterEvent<TEvent>(Action<TEvent> onEvent) => _events.Register(onEvent);
    }

    // ---- capability interfaces ----
    public interface IBelongToArchitecture { IArchitecture GetArchitecture(); }
    public interface ICanSetArchitecture { void SetArchitecture(IArchitecture architecture); }
    public interface ICanGetModel : IBelongToArchitecture { }
    public interface ICanGetSystem : IBelongToArchitecture { }
    public interface ICanGetUtility : IBelongToArchitecture { }
    public interface ICanSendCommand : IBelongToArchitecture { }
    public interface ICanSendQuery : IBelongToArchitecture { }
    public interface ICanSendEvent : IBelongToArchitecture { }
    public interface ICanRegisterEvent : IBelongToArchitecture { }

    // ---- roles ----
    public interface IController : ICanGetModel, ICanGetSystem, ICanGetUtility, ICanSendCommand,
        ICanSendQuery, ICanRegisterEvent { }

    public interface IModel : ICanSetArchitecture, ICanGetUtility, ICanSendEvent
    {
        void Init();
    }

    public interface ISystem : ICanSetArchitecture, ICanGetModel, ICanGetSystem, ICanGetUtility,
        ICanSendEvent, ICanRegisterEvent
    {
        void Init();
    }

    public interface IUtility { }

    public interface ICommand : ICanSetArchitecture, ICanGetModel, ICanGetSystem, ICanGetUtility,
        ICanSendCommand, ICanSendQuery, ICanSendEvent
    {
        void Execute();
    }

    public interface IQuery<TResult> : ICanSetArchitecture, ICanGetModel, ICanGetSystem, ICanSendQuery
    {
        TResult Do();
    }

    // ---- bases ----
    public abstract class AbstractModel : IModel
    {
        private IArchitecture _architecture;
        IArchitecture IBelongToArchitecture.GetArchitecture() => _architecture;
        void ICanSetArchitecture.SetArchitecture(IArchitecture architecture) => _architecture = architecture;
        void IModel.Init() => OnInit();
        protected abstract void OnInit();
        // GameDBModel overrides it; nothing here deinitialises the architecture, so it is not called.
        protected virtual void OnDeinit() { }
    }

    public abstract class AbstractSystem : ISystem
    {
        private IArchitecture _architecture;
        IArchitecture IBelongToArchitecture.GetArchitecture() => _architecture;
        void ICanSetArchitecture.SetArchitecture(IArchitecture architecture) => _architecture = architecture;
        void ISystem.Init() => OnInit();
        protected abstract void OnInit();

        // src/BattleManageSystem.WavesAndProgress.cs calls GetUtility<T>() without `this.` from a system.
        protected T GetUtility<T>() where T : class, IUtility => _architecture.GetUtility<T>();
    }

    public abstract class AbstractCommand : ICommand
    {
        private IArchitecture _architecture;
        IArchitecture IBelongToArchitecture.GetArchitecture() => _architecture;
        void ICanSetArchitecture.SetArchitecture(IArchitecture architecture) => _architecture = architecture;
        void ICommand.Execute() => OnExecute();
        protected abstract void OnExecute();
    }

    public abstract class AbstractQuery<TResult> : IQuery<TResult>
    {
        private IArchitecture _architecture;
        IArchitecture IBelongToArchitecture.GetArchitecture() => _architecture;
        void ICanSetArchitecture.SetArchitecture(IArchitecture architecture) => _architecture = architecture;
        TResult IQuery<TResult>.Do() => OnDo();
        protected abstract TResult OnDo();
    }

    // ---- what each capability allows ----
    public static class CanGetModelExtension
    {
        public static T GetModel<T>(this ICanGetModel self) where T : class, IModel =>
            self.GetArchitecture().GetModel<T>();
    }

    public static class CanGetSystemExtension
    {
        public static T GetSystem<T>(this ICanGetSystem self) where T : class, ISystem =>
            self.GetArchitecture().GetSystem<T>();
    }

    public static class CanGetUtilityExtension
    {
        public static T GetUtility<T>(this ICanGetUtility self) where T : class, IUtility =>
            self.GetArchitecture().GetUtility<T>();
    }

    public static class CanSendCommandExtension
    {
        public static void SendCommand<T>(this ICanSendCommand self, T command) where T : ICommand =>
            self.GetArchitecture().SendCommand(command);
    }

    public static class CanSendQueryExtension
    {
        public static TResult SendQuery<TResult>(this ICanSendQuery self, IQuery<TResult> query) =>
            self.GetArchitecture().SendQuery(query);
    }

    public static class CanSendEventExtension
    {
        public static void SendEvent<T>(this ICanSendEvent self) where T : new() =>
            self.GetArchitecture().SendEvent<T>();

        public static void SendEvent<T>(this ICanSendEvent self, T e) =>
            self.GetArchitecture().SendEvent(e);
    }

    public static class CanRegisterEventExtension
    {
        public static IUnRegister RegisterEvent<T>(this ICanRegisterEvent self, Action<T> onEvent) =>
            self.GetArchitecture().RegisterEvent(onEvent);
    }
}
