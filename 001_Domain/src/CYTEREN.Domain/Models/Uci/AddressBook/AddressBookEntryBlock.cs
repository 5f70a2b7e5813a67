/*
 * Models one named block of an address book entry as an observable collection of attributes and
 * lifts their validation state up to the block. As attributes enter or leave the collection, the
 * handler subscribes to or unsubscribes from their ErrorsChanged. Any such change sets HasErrors
 * to whether any attribute has errors and raises AttributeErrorsChanged for the owning entry. The
 * copy constructor subscribes before adding the copies, so each copied attribute is wired.
 */
using IO.Swagger.Model;
using CYTEREN.Domain.Models.Uci.AddressBook;
using CYTEREN.Domain.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CYTEREN.Domain.Models.Uci.AddressBook
{
    public class AddressBookEntryBlock : INotifyPropertyChanged
    {
		private ObservableCollection<AddressBookAttribute> _blockAttributes;
        private bool _hasErrors;
	
		/// <summary>
		/// Name of the the block e.g. ippbx, contact, device 
		/// </summary>
		public string BlockName { get; set; }

		/// <summary>
		/// Ressource key of the the block e.g. cyteren.stippbx_asterisk.templates.adbook.contact 
		/// </summary>
		public string BlockResourceKey { get; set; }

		/// <summary>
		/// List of all attributes  
		/// </summary>
		public ObservableCollection<AddressBookAttribute> BlockAttributes
		{
			get => _blockAttributes;
			set => _blockAttributes = value;
		}

		public bool HasErrors
		{
			get => _hasErrors;
			set
			{
				_hasErrors = value;
				OnPropertyChanged();
			}
		}

		public event EventHandler AttributeErrorsChanged;

		internal AddressBookEntryBlock(Block block)
		{
			BlockName = block.Name;
			BlockResourceKey = block.ResourceKey;
			BlockAttributes = new ObservableCollection<AddressBookAttribute>();
			BlockAttributes.CollectionChanged += OnBlockAttributesCollectionChanged;
			// The handler is attached before this call, so any attributes the helper adds to the
			// existing collection get their ErrorsChanged wired.
			RestUtils.GetBlockAttributes(block, ref _blockAttributes);
		}

		/// <summary>
		/// A Replace arrives with both lists filled, so the old attribute is unhooked and the new
		/// one hooked in a single call.
		/// </summary>
		private void OnBlockAttributesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			var oldItems = e.OldItems;
			if (oldItems != null)
			{
				foreach (var child in oldItems.OfType<AddressBookAttribute>())
				{
					child.ErrorsChanged -= OnAttributeErrorsChanged;
				}
			}

			var newItems = e.NewItems;
			if (newItems != null)
			{
				foreach (var child in newItems.OfType<AddressBookAttribute>())
				{
					child.ErrorsChanged += OnAttributeErrorsChanged;
				}
			}
		}

		private void OnAttributeErrorsChanged(object sender, DataErrorsChangedEventArgs e)
		{
			// Recomputed over all attributes rather than taken from the sender. If one attribute
			// turns valid while another still fails, HasErrors stays true.
			HasErrors = _blockAttributes.Any(attribute => attribute.HasErrors);

			AttributeErrorsChanged?.Invoke(this, EventArgs.Empty);
		}

		internal AddressBookEntryBlock(AddressBookEntryBlock block)
		{
			BlockName = block.BlockName;
			BlockResourceKey = block.BlockResourceKey;
			_blockAttributes = new ObservableCollection<AddressBookAttribute>();
			_blockAttributes.CollectionChanged += OnBlockAttributesCollectionChanged;
			if (block.BlockAttributes == null)
			{
				return;
			}

			foreach (var attr in block.BlockAttributes)
			{
				// Each attribute is deep-copied, so editing values in the copy leaves the source
				// block untouched.
				_blockAttributes.Add(new AddressBookAttribute(attr));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
    }
}
