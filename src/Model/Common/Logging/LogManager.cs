using Assets.Dependencies.Logging;
using System;
using System.Collections.Generic;

namespace Assets.Model.Common.Logging
{
    /// <summary>
    /// Центральный локатор для удобства использования. 
    /// </summary>
    public static class LogManager
    {
        private static readonly object Lock = new object();
        /// <summary>
        /// One logger per name; a repeat request for the same name returns the same instance, so
        /// per-name switches stay in effect.
        /// </summary>
        private static readonly Dictionary<string, UnityLogger> Loggers = new Dictionary<string,UnityLogger>();
		
		/// <summary>
		/// Every level starts switched on, before any caller can read the flags.
		/// </summary>
		static LogManager() { Enable(); }

        /// <summary>
        /// Если значение установлено, то отключает/включает запись логов <see cref="LogType.Log"/> для всех обменов.
        /// </summary>
        public static bool IsDebugEnabled { get; set; }

        /// <summary>
        /// Если значение установлено, то отключает/включает запись логов <see cref="LogType.Info"/> для всех обменов.
        /// </summary>
        public static bool IsInfoEnabled { get; set; }

        /// <summary>
        /// Если значение установлено, то отключает/включает запись логов <see cref="LogType.Warning"/> для всех обменов.
        /// </summary>
        public static bool IsWarnEnabled { get; set; }

        /// <summary>
        /// Если значение установлено, то отключает/включает запись логов <see cref="LogType.Error"/> для всех обменов.
        /// </summary>
        public static bool IsErrorEnabled { get; set; }

        /// <summary>
        /// Возвращает логгер по указанному типу. 
        /// </summary>
        public static ILog GetLogger(Type type)
        {
            // Only the short type name is used, so types with the same name in different
            // namespaces share one logger.
            return GetLoggerImpl(type.Name);
        }

        /// <summary>
        /// Возвращает логгер по указанному имени. 
        /// </summary>
        public static ILog GetLogger(string name)
        {
            return GetLoggerImpl(name);
        }

        private static UnityLogger GetLoggerImpl(string name)
        {
            // The lock makes lookup and insert a single step, so two threads asking for a new name
            // cannot both try to add it and throw on the duplicate key.
            lock(Lock)
            {
                UnityLogger result;
                if(!Loggers.TryGetValue(name, out result))
                {
                    Loggers.Add(name, result = new UnityLogger(name));
                }
                return result;
            }
        }

        /// <summary>
        /// Включает/выключает в общем случае возможность вывода любых сообщений через текущий логгер. 
        /// </summary>
        public static void Enable(bool enable)
        {
            // This sets the global flags only; per-name IsEnabled switches are left as they are.
            IsDebugEnabled = enable;
            IsInfoEnabled = enable;
            IsWarnEnabled = enable;
            IsErrorEnabled = enable;
        }

        /// <summary>
        /// Вызывает <see cref="Enable(bool)"/> с аргументом <see langword="true"/>. 
        /// </summary>
        public static void Enable() { Enable(true); }

        /// <summary>
        /// Вызывает <see cref="Enable(bool)"/> с аргументом <see langword="false"/>. 
        /// </summary>
        public static void Disable() { Enable(false); }

        public static void Enable(string name, bool enable)
        {
            // Creates the logger if it does not exist yet, so a name can be switched off before
            // its first use.
            GetLoggerImpl(name).IsEnabled = enable;
        }

        public static void Enable(string name)
        {
            Enable(name, true);
        }

        public static void Disable(string name)
        {
            Enable(name, false);
        }

        /// <summary>
        /// A null array throws in foreach; an empty one does nothing.
        /// </summary>
        public static void Enable(bool enable, params string[] names)
        {
            foreach(var name in names)
            {
                Enable(name, enable);
            }
        }

        public static void Enable(params string[] names)
        {
            foreach(var name in names)
            {
                Enable(name, true);
            }
        }

        public static void Disable(params string[] names)
        {
            foreach(var name in names)
            {
                Disable(name);
            }
        }
    }
}
