/*
 * Declares the factory contract that Log relies on, and a factory whose loggers all write to one
 * shared file, torrafen.log in the user's ApplicationData folder.
 */
using System;
using System.IO;

namespace Selmetra.TORRAFEN.Logger
{
    internal interface ILoggerFactory
    {
        ILogger ForContext<T>();
        ILogger ForContext(string propertyName, string value);
        void CloseAndFlush();
    }

    internal class SingleFileFactory : ILoggerFactory
    {
        /// <summary>
        /// Static, so every instance of this factory shares one file; it is created on first access
        /// through the Singleton property.
        /// </summary>
        private static SingleFileLog singleton;

        public ILogger ForContext<T>()
        {
            return new SingleFileLogger(typeof(T).FullName, Singleton);
        }

        public ILogger ForContext(string propertyName, string value)
        {
            return new SingleFileLogger(propertyName + "=" + value, Singleton);
        }

        public void CloseAndFlush()
        {
        }

        private static SingleFileLog Singleton
        {
            get
            {
                if (singleton == null)
                    singleton = new SingleFileLog(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "torrafen.log"));

                return singleton;
            }
        }
    }
}
