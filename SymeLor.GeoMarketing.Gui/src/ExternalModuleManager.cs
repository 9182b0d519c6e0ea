using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Central registration for graphs or other Gui elements that contain
	/// references to loaded resources, thus preventing the deletion of a resource
	/// from GUI (without beeing loaded) while an external dll still has a loaded instance.
	/// </summary>
	internal class ExternalModuleManager
	{

		/// <summary>
		/// Register loaded resource
		/// </summary>
		public void RegisterLoadedResource(IRegisteredLoadedResource registeredLoadedResource)
		{
			// There is no duplicate check: the same object added twice is listed twice, and each
			// Deregister call removes one entry.
			_registeredLoadedResources.Add(registeredLoadedResource);
		}
		/// <summary>
		/// Deregister loaded resource
		/// </summary>
		public void DeregisterLoadedResource(IRegisteredLoadedResource registeredLoadedResource)
		{
			// Removing an entry while BeforeDelete enumerates the list would throw, so the removal
			// is queued.
			if (_insideBeforeDeleteLoop)
			{
				_deregResourcesWhileBeforeDelete.Add(registeredLoadedResource);
				return;
			}

			if (_registeredLoadedResources.IndexOf(registeredLoadedResource) != -1)
				_registeredLoadedResources.Remove(registeredLoadedResource);
		}
		/// <summary>
		/// Check if GUI is the only loader of a resource. In this case the user should
		/// not be allowed to locally delete the resource.
		/// </summary>
		public bool IsResourceOnlyLoadedExernally(ProjectResource r)
		{
			int numLoads = 0;

			foreach (IRegisteredLoadedResource registeredLoadedResource in _registeredLoadedResources)
			{
				// Layers are matched by BaseLayer, so different layers over one base count
				// together.
				if (r is Layer && registeredLoadedResource.Resource is Layer)
				{
					if (((Layer)r).BaseLayer.Equals(((Layer)registeredLoadedResource.Resource).BaseLayer))
						numLoads += registeredLoadedResource.LoadCount;
				}
				else
				{
					if (r.Equals(registeredLoadedResource.Resource))
						numLoads += registeredLoadedResource.LoadCount;
				}
			}
			
			// True when registered load counts account for every local instance. For example,
			// LocalOpenInstances 3 with counts 2 and 1 gives true. No registrations and 0
			// instances also gives true.
			return numLoads == r.LocalOpenInstances;
		}
		/// <summary>
		/// Check if GUI is not allowed to delete a resource
		/// </summary>
		public bool IsResourceDeleteDeniedExternally(ProjectResource r)
		{
			foreach (IRegisteredLoadedResource registeredLoadedResource in _registeredLoadedResources)
			{
				if (r is Layer && registeredLoadedResource.Resource is Layer)
				{
					// A pair of layers is decided by base layer alone and never reaches the
					// equality test below.
					if (!((Layer)r).BaseLayer.Equals(((Layer)registeredLoadedResource.Resource).BaseLayer))
						continue;
					
					if (registeredLoadedResource.MayGuiDelete)
						continue;

					return true;
				}

				if (r.Equals(registeredLoadedResource.Resource) && !registeredLoadedResource.MayGuiDelete)
					return true;
			}

			return false;
		}
		/// <summary>
		/// Call BeforeDelete() for all registered resources
		/// </summary>
		public void BeforeDelete(ProjectResource r)
		{
			try
			{
				// Queued entries from an earlier run are discarded before a new loop starts.
				_deregResourcesWhileBeforeDelete.Clear();

				_insideBeforeDeleteLoop = true;

				foreach (IRegisteredLoadedResource registeredLoadedResource in _registeredLoadedResources)
				{
					if (r is Layer && registeredLoadedResource.Resource is Layer)
					{
						if (((Layer)r).BaseLayer.Equals(((Layer)registeredLoadedResource.Resource).BaseLayer))
							registeredLoadedResource.BeforeDelete(r);
					}
					else
					{
						if (r.Equals(registeredLoadedResource.Resource))
							registeredLoadedResource.BeforeDelete(r);
					}
				}
			}
			finally
			{
				// The flag is reset, also when a callback throws, before draining, so
				// DeregisterLoadedResource removes entries at once instead of queuing them again.
				_insideBeforeDeleteLoop = false;

				while (_deregResourcesWhileBeforeDelete.Count > 0)
				{
					DeregisterLoadedResource(_deregResourcesWhileBeforeDelete[0]);
					_deregResourcesWhileBeforeDelete.RemoveAt(0);
				}
			}
		}

		/// <summary>
		/// Stores references to registered IRegisteredLoadedResource implementers
		/// </summary>
		private List<IRegisteredLoadedResource> _registeredLoadedResources = new List<IRegisteredLoadedResource>();
		/// <summary>
		/// Stores references to resources if they are deregistered while inside
		/// BeforeDelete() loop
		/// </summary>
		private List<IRegisteredLoadedResource> _deregResourcesWhileBeforeDelete = new List<IRegisteredLoadedResource>();

		/// <summary>
		/// If true, currently inside BeforeDelete() loop (which is called before a
		/// resource is deleted).
		/// Implementers of IRegisteredLoadedResource (e.g. Graph) will call
		/// ExternalModuleManager.DeregisterLoadedResource() while inside their BeforeDelete().
		/// This would modify the collection _registeredLoadedResources which
		/// causes an InvalidOperationException inside BeforeDelete loop. Therefor
		/// calls to DeregisterLoadedResource() that happen while inside BeforeDelete
		/// loop are delayed.
		/// </summary>
		private bool _insideBeforeDeleteLoop = false;
	}
}
