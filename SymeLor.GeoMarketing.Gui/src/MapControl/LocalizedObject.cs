/*
 * Lets a subclass shape how its properties appear through type descriptors: each property is
 * wrapped in a LocalizedPropertyDescriptor built with StringTablePrefix, names in
 * InvisibleProperties are dropped, and OrderedProperties can fix the order. Subclasses set these
 * protected fields before the first GetProperties call, as VisibilityRange does in its
 * constructor, because the results are cached. The other ICustomTypeDescriptor members pass
 * straight to TypeDescriptor with noCustomTypeDesc set to true, so the lookup does not call back
 * into this class.
 */
using System;
using System.ComponentModel;

namespace SymeLor.GeoMarketing.Gui.MapControl
{
	internal class LocalizedObject : ICustomTypeDescriptor
	{
		#region private data
		
		/// <summary>
		/// Built on the first request and cached, so later changes to OrderedProperties,
		/// InvisibleProperties or the prefix take no effect; it is rebuilt when another
		/// attribute filter is passed.
		/// </summary>
		private PropertyDescriptorCollection _localizedProps;
		/// <summary>
		/// This is the filter the cache was built for. It is compared by reference, so passing an
		/// equal but new array rebuilds the cache.
		/// </summary>
		private Attribute[] _localizedAttributes;
		private PropertyDescriptorCollection _allProps;
		
		#endregion 
		
		#region protected data
		
		protected string[] OrderedProperties;
		protected string[] InvisibleProperties;
		protected string StringTablePrefix = "";
		
		#endregion
	
		public LocalizedObject()
		{
		}

		#region private methods

		private bool IsPropertyInvisible(string Name)
		{
			if(InvisibleProperties != null) 
			{
				for(int i = 0; i < InvisibleProperties.Length; i++) 
				{
					// Names match only by exact, case-sensitive string equality.
					if(InvisibleProperties[i] == Name) return true;
				}
			}
			return false;
		}

		#endregion 
		#region public methods
		
		public TypeConverter GetConverter()
		{
			return TypeDescriptor.GetConverter(this, true);
		}

		public EventDescriptorCollection GetEvents(Attribute[] attributes)
		{
			return TypeDescriptor.GetEvents(this, attributes, true);
		}
  
		EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
		{
			return TypeDescriptor.GetEvents(this, true);
		}

		public string GetComponentName()
		{
			return TypeDescriptor.GetComponentName(this, true);
		}

		public object GetPropertyOwner(PropertyDescriptor pd)
		{
			// Every property descriptor reports this object as its owner.
			return this;
		}

		public AttributeCollection GetAttributes()
		{
			return TypeDescriptor.GetAttributes(this, true);
		}

		public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			if(_localizedProps == null || _localizedAttributes != attributes) 
			{
				// 1 get all properties
				PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(this, attributes, true);
				_localizedProps = new PropertyDescriptorCollection(null);
				_localizedAttributes = attributes;
				
				// 2 do we have our properties ordered?
				if(OrderedProperties == null || OrderedProperties.Length != pdc.Count) 
				{
					// This branch runs when no order is given or the order's length differs from
					// the number of properties found, for example 3 names for 2 properties. The
					// descriptor's own order is kept then.
					foreach (PropertyDescriptor pd in pdc) {
						if(!IsPropertyInvisible(pd.Name)) {
							_localizedProps.Add(new LocalizedPropertyDescriptor(pd, StringTablePrefix));
						}
					}
				} 
				else 
				{
					// 3 add them in the correct order if we do
					for(int i = 0; i < OrderedProperties.Length; i++) 
					{
						// Each listed name is found by scanning all properties. A name with no
						// match adds nothing, and a property that is not listed is left out, so
						// with {"FromScale","ToScale"} only those two appear, in that order.
						foreach (PropertyDescriptor pd in pdc) 
						{
							if(pd.Name == OrderedProperties[i]) 
							{
								if(!IsPropertyInvisible(pd.Name)) 
								{
									_localizedProps.Add(new LocalizedPropertyDescriptor(pd, StringTablePrefix));
								}
								// Stopping at the first match means each listed name adds at most
								// one descriptor.
								break;
							}
						}
					}
				}
			}
			return _localizedProps;
		}
		
		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
		{
			// This overload ignores InvisibleProperties and ordering, and keeps its own cache
			// apart from the filtered overload.
			if(_allProps == null) 
			{
				PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(this, true);
				_allProps = new PropertyDescriptorCollection(null);
				foreach (PropertyDescriptor pd in pdc) 
				{
					_allProps.Add(new LocalizedPropertyDescriptor(pd, StringTablePrefix));
				}
			}
			return _allProps;
			
		}

		public object GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(this, editorBaseType, true);
		}

		public PropertyDescriptor GetDefaultProperty()
		{
			return TypeDescriptor.GetDefaultProperty(this, true);
		}

		public EventDescriptor GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this, true);
		}

		public string GetClassName()
		{
			return TypeDescriptor.GetClassName(this, true);
		}

		#endregion
	}
}
