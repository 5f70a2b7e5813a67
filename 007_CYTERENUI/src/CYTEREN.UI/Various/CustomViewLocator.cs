using NLog;
using ReactiveUI;
using SolvaRia.Utils.Utils;
using Splat;
using CYTEREN.UI.ViewModels.Widgets.WebViews;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

namespace CYTEREN.UI.Various
{
	/// <summary>
	/// This code is an exact replica of the default implementation of ReactiveUI's ViewLocator with the exception of a cached ViewModel.
	/// We need the cache because the neon widget does not use the constructor for the ctor argument injection, but instead the "InitializeComponents" method.
	///
	/// To make that possible MainWindow needs to instantiate the widgetview and pass it to the neon library. As we have no sane way to provide the viewmodel
	/// to a view there is no viewmodel constructor parameter we could pass the viewmodel. BUT - ReactiveUI's internals will still try to pass a viewmodel to the
	/// widgetview by using the ViewModel property of its view. Because we can not assign the viewmodel here it will still fail. We need to cache the viewmodel
	/// and pass it to the RegisterViewWindowResult function when LoadCurrentNeonWidgetView is called.
	/// </summary>
	public sealed class CustomViewLocator : IViewLocator, IEnableLogger
	{
		public Func<string, string> ViewModelToViewFunc { get; set; }

		#region Caching / Workaround for configuration service
		// This cache contains the viewmodel and the view that should be cached
		// deliberately only caching the neon view
		private KeyValuePair<WebViewNeonViewModel, IViewFor> _cachedNeonWidget;
		#endregion

		private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();

		internal CustomViewLocator(Func<string, string>? viewModelToViewFunc = null)
		{
			_cachedNeonWidget = new KeyValuePair<WebViewNeonViewModel, IViewFor>();
			// By default every "ViewModel" in the assembly-qualified name is replaced, namespace
			// included. For example "App.ViewModels.MainViewModel, App" becomes
			// "App.Views.MainView, App".
			ViewModelToViewFunc = viewModelToViewFunc ?? (vm => vm.Replace("ViewModel", "View"));
		}

		/// <summary>
		///     Resolves an <see cref="IViewFor" /> implementation that is associated with an specific view model.
		/// </summary>
		/// <param name="viewModel">A viewmodel to resolve the view for.</param>
		/// <param name="contract">The string contract, if any, to resolve the view.</param>
		/// <typeparam name="T">Type of the viewmodel.</typeparam>
		/// <returns>An instance of <see cref="IViewFor" /> containing the resolved view or <see langword="null" /> when not found.</returns>
		[RequiresDynamicCode("View resolution uses reflection and type discovery")]
		[RequiresUnreferencedCode("View resolution may reference types that could be trimmed")]
		public IViewFor? ResolveView<T>(T viewModel, string? contract = null)
		{
			if (viewModel is null)
			{
				throw new ArgumentNullException(nameof(viewModel));
			}

			// Check for cached view -> use viewmodel
			if (viewModel is WebViewNeonViewModel neonViewModel)
			{
				// Once a view is cached, any WebViewNeonViewModel instance gets that same view,
				// whatever the contract. The view's ViewModel is not set here;
				// GetNeonViewWithAssociatedViewModel assigns it.
				if (_cachedNeonWidget.Key != null)
				{
					return _cachedNeonWidget.Value;
				}
				var result = GetViewFor(viewModel, contract);
				if (result != null)
				{
					// Only a successful resolution is cached, so after a failure the next call
					// tries again.
					_cachedNeonWidget = new KeyValuePair<WebViewNeonViewModel, IViewFor>(neonViewModel, result);
				}
				return result;
			}

			return GetViewFor(viewModel, contract);
		}

		// used to return the cached widgetview. We use this when loading our own WebWidget to ensure that the viewmodel is set and the widgetview is a singleton
		public IViewFor? GetNeonViewWithAssociatedViewModel()
		{
			if (_cachedNeonWidget.Key == null)
			{
				return null; // No viewmodel there prepared, will not have neon widget enabled
			}

			// The view is assigned the cached viewmodel here, because ResolveView hands it out
			// without setting ViewModel.
			_cachedNeonWidget.Value.ViewModel = _cachedNeonWidget.Key;
			return _cachedNeonWidget.Value;
		}

		private IViewFor? GetViewFor<T>(T viewModel, string? contract = null)
		{
			// Candidates are tried in a fixed order, and the first non-null result wins: the
			// runtime type, then the declared T, then the interface/class counterpart of the
			// runtime type, then that of T.
			var result = AttemptViewResolutionFor(viewModel.GetType(), contract);
			if (result != null)
			{
				return result;
			}

			result = AttemptViewResolutionFor(typeof(T), contract);
			if (result != null)
			{
				return result;
			}

			result = AttemptViewResolutionFor(ToggleViewModelType(viewModel.GetType()), contract);
			if (result != null)
			{
				return result;
			}

			result = AttemptViewResolutionFor(ToggleViewModelType(typeof(T)), contract);
			if (result != null)
			{
				return result;
			}

			// We have not been able to find a usable IViewFor, so we return null
			_logger.Warn(
				$"Failed to resolve view for view model type '{typeof(T).FullName}'.");
			return null;
		}

		/// <summary>
		/// Call this method after showing the window and thus loading the neon widget to remove
		/// the cached view. The intention is to keep the widget instantiated when switching between connected / disconnected states while using the core
		/// most of the configuration data required (maximized widget etc.) will be changed through the message envelopes. Only theme/language changes in the core will
		/// cause new widget initializing as will a new login to a different instance.
		/// Called from the reactive connection handling.
		/// </summary>
		/// <param name="webViewNeonViewModel">the view model; the cache is only cleared when it is not null.</param>
		public void RemoveNeonView(WebViewNeonViewModel? webViewNeonViewModel)
		{
			// A null argument leaves the cache untouched. Otherwise the cache is cleared whichever
			// viewmodel is passed, since it is never compared with the cached key.
			if (webViewNeonViewModel == null) return;
			_cachedNeonWidget = new KeyValuePair<WebViewNeonViewModel, IViewFor>();
		}


		[RequiresDynamicCode("Type resolution requires dynamic code generation")]
		[RequiresUnreferencedCode("Type resolution may reference types that could be trimmed")]
		private static Type? ToggleViewModelType(Type viewModelType)
		{
			var assemblyQualifiedName = viewModelType.AssemblyQualifiedName;
			if (assemblyQualifiedName == null)
			{
				return null;
			}

			// An interface whose name does not start with 'I' has no counterpart and yields null.
			if (viewModelType.GetTypeInfo().IsInterface)
			{
				if (viewModelType.Name.StartsWith('I'))
				{
					return Reflection.ReallyFindType(DeinterfaceifyTypeName(assemblyQualifiedName), false);
				}
			}
			else
			{
				return Reflection.ReallyFindType(InterfaceifyTypeName(assemblyQualifiedName), false);
			}

			return null;
		}

		private static string DeinterfaceifyTypeName(string typeName)
		{
			var assemblyIdentifier = typeName.IndexOf(',');
			// The last dot before the first comma marks the start of the simple name. For example
			// "A.B.IFoo, Asm" has the comma at 8 and the dot at 3, giving "A.B.Foo, Asm". With no
			// dot the index is -1, so the first character is dropped.
			var lastDotIndex = typeName.LastIndexOf('.', assemblyIdentifier - 1);
			return String.Concat(typeName.AsSpan(0, lastDotIndex + 1), typeName.AsSpan(lastDotIndex + 2));
		}

		private static string InterfaceifyTypeName(string typeName)
		{
			var assemblyIdentifier = typeName.IndexOf(',');
			var lastDotIndex = typeName.LastIndexOf('.', assemblyIdentifier - 1);
			// For example "A.B.Foo, Asm" becomes "A.B.IFoo, Asm".
			return typeName.Insert(lastDotIndex + 1, "I");
		}

		[RequiresDynamicCode("View resolution uses reflection and type discovery")]
		[RequiresUnreferencedCode("View resolution may reference types that could be trimmed")]
		private IViewFor? AttemptViewResolutionFor(Type? viewModelType, string? contract)
		{
			if (viewModelType is null)
			{
				return null;
			}

			var assemblyQualifiedName = viewModelType.AssemblyQualifiedName;
			if (assemblyQualifiedName == null)
			{
				return null;
			}

			// First we try to resolve the type naming convention
			var viewModelToViewFuncedType = ViewModelToViewFunc(assemblyQualifiedName);
			var resolvedView = AttemptViewResolution(viewModelToViewFuncedType, contract);
			// Then, we try to resolve naive IViewFor<T>
			if (resolvedView != null)
			{
				return resolvedView;
			}

			viewModelToViewFuncedType = typeof(IViewFor<>).MakeGenericType(viewModelType).AssemblyQualifiedName;
			resolvedView = AttemptViewResolution(viewModelToViewFuncedType, contract);
			// Then, we try to resolve IViewFor<BaseType>:
			if (resolvedView != null)
			{
				return resolvedView;
			}

			// Only the immediate base type is tried, not the whole hierarchy.
			if (viewModelType.BaseType == null)
			{
				return null;
			}

			var baseType = typeof(IViewFor<>).MakeGenericType(viewModelType.BaseType).AssemblyQualifiedName;
			resolvedView = AttemptViewResolution(baseType, contract);
			return resolvedView;
		}

		[RequiresDynamicCode("View resolution uses reflection and type discovery")]
		[RequiresUnreferencedCode("View resolution may reference types that could be trimmed")]
		private IViewFor? AttemptViewResolution(string viewTypeName, string? contract)
		{
			try
			{
				var type = Reflection.ReallyFindType(viewTypeName, false);
				if (type == null)
				{
					return null;
				}

				// The object is looked up in Splat under the given contract. A registered object
				// that does not implement IViewFor counts as not found.
				var obj = Locator.Current.GetService(type, contract);

				if (obj is not IViewFor view) // is null check
				{
					return null;
				}

				_logger.Trace($"Resolved service type '{type.FullName}'");
				return view;
			}
			catch (Exception ex)
			{
				_logger.Error(ex, $"Exception occurred whilst attempting to resolve type {viewTypeName} into a view.");
				// The exception propagates after logging, so none of the remaining candidates are
				// tried.
				throw;
			}
		}
	}
}
