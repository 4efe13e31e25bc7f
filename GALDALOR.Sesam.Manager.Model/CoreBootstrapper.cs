/*
 * Sets up the service container for the manager model. It creates the container adapter and
 * registers each model service interface against an implementation with a lifetime. At run time it
 * loads activity types into the object factory, teaches the script builder about Version, and sets
 * a process-wide assembly filter for JavaScript expressions. It then wires a scripting engine
 * keyed by JobManager.GlobalId. RunCore resolves services that ConfigureServices registers, so it
 * relies on registration having run first.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using GALDALOR.BRIX.Rules.ExpressionParsing.JavaScript;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Commons.ComponentModel.Autofac;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Commons.ObservableModel.Scripting;
using GALDALOR.Commons.ObservableModel.Serialization;
using GALDALOR.Commons.ObservableModel.UndoRedo;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Model.JobComment;
using GALDALOR.Sesam.Manager.Model.Script;
using GALDALOR.Sesam.Manager.Model.Services;

namespace GALDALOR.Sesam.Manager.Model
{
    public class CoreBootstrapper : ServiceContainerBootstrapper
    {
        /// <summary>
        /// Supplies the container that the Container property used below works against.
        /// </summary>
        protected override IContainerAdapter CreateContainer()
        {
            return new ServiceContainerAdapter();
        }

        protected override void ConfigureServices()
        {
            // Singleton entries are shared for the container's life. Scoped and PerContainer
            // entries follow whatever those options mean in the adapter. The IfMissing form lets a
            // registration made elsewhere for the same interface be kept rather than replaced.
            Container.RegisterTypeIfMissing<IApplicationPreferences, ApplicationPreferences>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<IOptionsService, OptionsService>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<IRecentJobsProvider, RecentJobsProvider>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<IDataContext, XmlDataContext>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<IJobCommentCache, JobCommentCache>(ServiceLifetimeOption.Singleton);
            // The undo stack, scripting engine, object factory, script builder, logger, file
            // manager and scripting environment are scoped. This lets
            // ConfigureGlobalScriptingService resolve its own set of them under the
            // JobManager.GlobalId key.
            Container.RegisterTypeIfMissing<IUndoRedoService, UndoRedoService>(ServiceLifetimeOption.Scoped);
            Container.RegisterTypeIfMissing<IScriptingService, SesamManagerJavaScriptEngine>(ServiceLifetimeOption.Scoped);
            Container.RegisterTypeIfMissing<IObjectFactory, ObjectFactory>(ServiceLifetimeOption.Scoped);
            Container.RegisterTypeIfMissing<IScriptBuilder, SesamManagerJavaScriptBuilder>(ServiceLifetimeOption.Scoped);
            Container.RegisterTypeIfMissing<IScriptLogger, ScriptLogger>(ServiceLifetimeOption.Scoped);
            Container.RegisterTypeIfMissing<ISerializationService, SerializationService>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<IFileManager, FileManager>(ServiceLifetimeOption.Scoped);
            Container.RegisterTypeIfMissing<IScriptingEnvironment, ScriptingEnvironment>(ServiceLifetimeOption.Scoped);
            Container.RegisterTypeIfMissing<IScriptOutputCache, ScriptOutputCache>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<IMessageListCache, MessageListCache>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<IImportExportService, ImportExportService>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<IJobManager, JobManager>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<ISesamApplicationService, SesamApplicationService>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<IScriptConvertService, ScriptConvertService>(ServiceLifetimeOption.Singleton);
            // The only registration using PerContainer rather than Singleton or Scoped.
            Container.RegisterTypeIfMissing<IArchivingService, ArchivingService>(ServiceLifetimeOption.PerContainer);
            Container.RegisterTypeIfMissing<ITaskExecutionService, TaskExecutionService>(ServiceLifetimeOption.Singleton);
        }

        protected override void RunCore()
        {
            // Register activity types for object factory.
            var objectFactory = Container.TryResolve<IObjectFactory>();
            // TryResolve lets startup continue without an object factory, so activity registration
            // is just skipped when none resolves.
            if (objectFactory != null)
            {
                // Hands the factory the whole assembly that defines Activity, not a single type.
                objectFactory.RegisterAssembly(typeof (Activity).Assembly);
            }

            //Register Version as a known type in the object model
            var objectBuilder = Container.Resolve<IScriptBuilder>();
            // Inside this namespace Version binds to the model's Version, not System.Version. The
            // lambda builds a new model Version from the source's Type, VersionNumber and
            // Platform.
            objectBuilder.RegisterType<Version>(x => new GALDALOR.Sesam.Manager.Model.Version(x.Type, x.VersionNumber, x.Platform));

            //Register OxyPlot globally.
            JavaScriptExpression.AssemblyFilter = (AssemblyName assembly) =>
            {
                // Accepts an assembly only when its simple name equals "OxyPlot", ignoring case.
                // Every other assembly is filtered out, and the setting is static, so it affects
                // every JavaScriptExpression.
                return string.Compare(assembly.Name, "OxyPlot", StringComparison.OrdinalIgnoreCase) == 0;
            };

            ConfigureGlobalScriptingService();
        }

        private void ConfigureGlobalScriptingService()
        {
            // Each service here is resolved under the same JobManager.GlobalId key, so the engine,
            // logger, environment and file manager belong together as the global set.
            var globalScriptingService = Container.Resolve<IScriptingService>(JobManager.GlobalId);

            // The id is set only when the resolved logger is the concrete ScriptLogger; any other
            // IScriptLogger implementation is left untouched.
            var scriptLogger = Container.Resolve<IScriptLogger>(JobManager.GlobalId) as ScriptLogger;
            if (scriptLogger != null) scriptLogger.Id = JobManager.GlobalId;

            var scriptingEnvironment = Container.Resolve<IScriptingEnvironment>(JobManager.GlobalId);

            var fileManager = Container.Resolve<IFileManager>(JobManager.GlobalId);
            // Tags the file manager with the global id before it is exposed to scripts.
            fileManager.Id = JobManager.GlobalId;

            // The environment and file manager become global objects of the global engine, so
            // scripts run on it can reach both.
            globalScriptingService.AddGlobalObject(scriptingEnvironment);
            globalScriptingService.AddGlobalObject(fileManager);
        }
    }
}
