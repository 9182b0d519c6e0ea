/*
 * Implements the shared base for layout elements that draw an outline, a shadow and an optional
 * hyperlink. It keeps these three values in fields and passes them through each persistence path:
 * a binary reader, a binary writer, an export writer and XML in both directions. Public accessors
 * open a transaction through the owner and take a read or write lock. Setters fire a before/after
 * event pair around saving a memento, so the transaction can restore the old state.
 * FormattedRectangle grows the element's rectangle by the shadow offset and half the pen size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

using System.Drawing;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Backend.Renderers;

using Infragistics.Documents.Reports.Graphics;
using Infragistics.Documents.Reports.Utils;


namespace SymeLor.GeoMarketing.Backend
{
	public abstract class DrawnLayoutElement : LayoutElement, IDrawnLayoutElement, ILayoutElement
	{
		//variables for optimization of access
		protected PenDescription _pen;
		protected ShadowDescription _shadow;
		/// <summary>
		/// Each constructor and the Hyperlink setter leave this non-null; an empty string means the
		/// element has no link.
		/// </summary>
		protected string _hyperlink;
		
		#region Construction
		/// <summary>
		/// Reads in the order StoreTo writes after the base data: pen struct, shadow struct, a
		/// 4-byte length, then that many UTF-8 bytes of hyperlink. Changing either side alone
		/// misaligns every later read.
		/// </summary>
		public DrawnLayoutElement(ProjectMember owner, Page page, GroupElement group, BinaryReader br, LayoutElementType type, long offset)
			: base(owner, page, group, br, type, offset)
		{
			_pen = RGX_PenDescription.ReadFrom(br).ToPenDescription();
			_shadow = RGX_ShadowDescription.ReadFrom(br).ToShadowDescription();
			int len = br.ReadInt32();
			// The length prefix written by StoreTo tells how many bytes belong to the link; zero
			// yields an empty string.
			_hyperlink = System.Text.Encoding.UTF8.GetString(br.ReadBytes(len));
		}

		public DrawnLayoutElement(ProjectMember owner, Page page, GroupElement group, LayoutElementType type, RECTANGLE rect, int key, int unsortedIndex)
			: base(owner, page, group, type, rect, key, unsortedIndex)
		{
			_pen = PenDescription.CreateDefault();
			_shadow = ShadowDescription.CreateDefault();
			_hyperlink = "";
		}

		/// <summary>
		/// Reads the child elements "pen" and "shadow" and the optional "link" attribute, which are
		/// the names CreateXml writes.
		/// </summary>
		public DrawnLayoutElement(XmlElement element, ProjectMember owner, Page page, GroupElement group, LayoutElementType type)
			: base(element, owner, page, group, type)
		{
			_pen = XmlTools.ParsePenElement((XmlElement)element.SelectSingleNode("pen"));
			_shadow = XmlTools.ParseShadowElement((XmlElement)element.SelectSingleNode("shadow"));
			_hyperlink = "";
			// A missing attribute keeps the link empty, matching CreateXml, which omits the
			// attribute for an empty link.
			if (element.HasAttribute("link"))
			{
				_hyperlink = element.GetAttribute("link");
			}
		}
		#endregion

		#region IDrawnLayoutElement Members

		public string Hyperlink
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				// A read-only access still opens an unnamed transaction and takes a read lock. The
				// catch rolls back and rethrows, and the finally calls CommitTransaction on every
				// exit, so each StartAndGetTransaction is matched by one CommitTransaction.
				Transaction transaction = _owner.StartAndGetTransaction(null);
				try
				{
					_owner.ReadLock(transaction);
					return _hyperlink;
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
			set
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				Transaction transaction = _owner.StartAndGetTransaction("TA_SetHyperlink");

				try
				{
					_owner.WriteLock(transaction);

					// Null is stored as an empty string, which keeps the field non-null for
					// StoreTo and GetStorageSize, both of which encode it as UTF-8.
					if (value == null)
					{
						value = "";
					}
					// Assigning the current value returns with no events and no memento; the
					// finally still commits the transaction.
					if (value.Equals(_hyperlink))
					{
						return;
					}
					// The false event fires before the change and the true event after it. The
					// memento is saved before the field is overwritten, so it captures the old
					// link.
					EventHub.FireEvent(transaction, this, EventHub.EventType.LinkChanged, false);
					transaction.SaveObjectMemento(this);
					_hyperlink = value;
					EventHub.FireEvent(transaction, this, EventHub.EventType.LinkChanged, true);
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
		}

		//
		// This is not a public property!
		// Just used internally.
		//
		internal int PenWidth
		{
			get
			{
				// Truncates a fractional pen size; for example, 2.7 gives 2.
				return (int)this.Pen.Size;
			}
		}
		

		public virtual PenDescription Pen
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				Transaction transaction = _owner.StartAndGetTransaction(null);
				try
				{
					_owner.ReadLock(transaction);
					return _pen;
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
			set
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				Transaction transaction = _owner.StartAndGetTransaction("TA_ChangeElementPen");

				try
				{
					_owner.WriteLock(transaction);

					// Unlike Hyperlink, this setter has no equality check, so assigning the same
					// pen still fires both events and saves a memento.
					EventHub.FireEvent(transaction, this, EventHub.EventType.PenChanged, false);
					transaction.SaveObjectMemento(this);
					int oldPenWidth = this.PenWidth;
					Size oldPenShadowOffset = this.ShadowOffset;
					_pen = value;
					EventHub.FireEvent(transaction, this, EventHub.EventType.PenChanged, true);
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
		}

		public void SetPen(PenDescription pen, PenDescription.UpdateFlags flags)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			// Opens a named outer transaction; the Pen setter called inside it opens its own, so
			// the read, the merge and the write happen under one write lock. Update merges only
			// the parts selected by flags into the current pen.
			Transaction transaction = _owner.StartAndGetTransaction("TA_ChangeElementPen");
			
			try
			{
				_owner.WriteLock(transaction);

				// Update pen properties (event is fired from property setter)
				this.Pen = this.Pen.Update(pen, flags);

			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		public Size ShadowOffset
		{
			get
			{
				ShadowDescription shadow = this.Shadow;
				// The offsets are truncated to whole units; for example, (3.9, -1.2) gives Size(3,
				// -1).
				return new Size((int)shadow.Offset.X, (int)shadow.Offset.Y);
			}
		}

		public virtual ShadowDescription Shadow
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				Transaction transaction = _owner.StartAndGetTransaction(null);
				try
				{
					_owner.ReadLock(transaction);
					return _shadow;
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
			set
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				Transaction transaction = _owner.StartAndGetTransaction("TA_ChangeElementShadow");

				try
				{
					_owner.WriteLock(transaction);

					EventHub.FireEvent(transaction, this, EventHub.EventType.ShadowChanged, false);
					transaction.SaveObjectMemento(this);
					Size oldShadowOffset = this.ShadowOffset;
					_shadow = value;
					EventHub.FireEvent(transaction, this, EventHub.EventType.ShadowChanged, true);
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
		}

		public virtual void SetShadow(ShadowDescription shadow, ShadowDescription.UpdateFlags flags)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			// Works like SetPen: reads the current shadow, merges the chosen parts of shadow by
			// flags, and writes back through the Shadow setter inside the same outer transaction.
			Transaction transaction = _owner.StartAndGetTransaction("TA_ChangeElementShadow");

			try
			{
				_owner.WriteLock(transaction);

				// Update shadow properties (event eventually fired from property setter)
				this.Shadow = this.Shadow.Update(shadow, flags);

			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		#endregion

		/// <summary>
		/// Must equal the number of bytes StoreTo writes: the base size, both struct sizes, 4 bytes
		/// for the int length prefix, and the UTF-8 byte count of the link.
		/// </summary>
		internal override int GetStorageSize()
		{
			unsafe
			{
				int res = base.GetStorageSize() + sizeof(RGX_PenDescription) + sizeof(RGX_ShadowDescription);;
				// aditional data:
				res += 4; // = sizeof(int)
				// For example, the link "abc" adds 4 + 3 = 7 bytes beyond the two structs.
				res += System.Text.Encoding.UTF8.GetByteCount(_hyperlink);
				return res;
			}
		}
		
		/// <summary>
		/// Writes the same layout the binary constructor reads: base data, pen, shadow,
		/// length-prefixed UTF-8 link.
		/// </summary>
		internal override void StoreTo(BinaryWriter bw, long offset)
		{
			base.StoreTo(bw, offset);
			RGX_PenDescription rgx = new RGX_PenDescription(_pen);
			rgx.WriteTo(bw);
			RGX_ShadowDescription rgx_sh = new RGX_ShadowDescription(_shadow);
			rgx_sh.WriteTo(bw);
			byte[] link_bytes = System.Text.Encoding.UTF8.GetBytes(_hyperlink);
			bw.Write(link_bytes.Length);
			bw.Write(link_bytes);
		}
		
		/// <summary>
		/// Follows StoreTo's layout, but writes the pen and shadow from the renderer's parameters
		/// rather than the stored fields. objRenderer is dereferenced, so it must not be null here.
		/// </summary>
		internal override void Export(BinaryWriter bw, ObjectRenderer objRenderer)
		{
			base.Export(bw, objRenderer);
			
			// Renderer parameters are looked up by name and by this element's _unsortedIndex, and
			// cast to the description types.
			PenDescription rendered_pen = (PenDescription) objRenderer.GetParameter("PEN_I", _unsortedIndex);
			new RGX_PenDescription(rendered_pen).WriteTo(bw);
			ShadowDescription rendered_shadow = (ShadowDescription) objRenderer.GetParameter("SHADOW_I", _unsortedIndex);
			new RGX_ShadowDescription(rendered_shadow).WriteTo(bw);
			byte[] link_bytes = System.Text.Encoding.UTF8.GetBytes(_hyperlink);
			bw.Write(link_bytes.Length);
			bw.Write(link_bytes);
		}

		internal override XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, ObjectRenderer objRenderer, LayoutExportCoverage coverage, Dictionary<IBackendRenderer, object> rendererHints)
		{
			XmlElement res = base.CreateXml(xmlDoc, saveBlocks, objRenderer, coverage, rendererHints);

			if (_hyperlink != null && !_hyperlink.Equals(string.Empty))
			{
				res.SetAttribute("link", _hyperlink);
			}
			// With a renderer, the pen and shadow written are its rendered values; without one,
			// they are the stored fields.
			if (objRenderer != null)
			{
				PenDescription rendered_pen = (PenDescription) objRenderer.GetParameter("PEN_I", _unsortedIndex);
				res.AppendChild(XmlTools.CreatePenElement(xmlDoc, "pen", rendered_pen));
			}
			else
			{
				res.AppendChild(XmlTools.CreatePenElement(xmlDoc, "pen", _pen));
			}
			
			if (objRenderer != null)
			{
				ShadowDescription rendered_shadow = (ShadowDescription) objRenderer.GetParameter("SHADOW_I", _unsortedIndex);
				res.AppendChild(XmlTools.CreateShadowElement(xmlDoc, "shadow", rendered_shadow));
			}
			else
			{
				res.AppendChild(XmlTools.CreateShadowElement(xmlDoc, "shadow", _shadow));
			}
			
			return res;
		}

		#region ISelectableLayoutElement Members - formatting
		
		internal override RECTANGLE FormattedRectangle
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				// Result is this.Rectangle combined with a copy shifted by the shadow offset, then
				// widened by half the pen size on every side.
				Transaction transaction = _owner.StartAndGetTransaction(null);
				try
				{
					_owner.ReadLock(transaction);
					// Get base rectangle, and then change its size according to the pen and shadow
					RECTANGLE result = this.Rectangle;
					{
						// Extend according to shadow
						RECTANGLE r = result;
						Size shadowOffset = this.ShadowOffset;
						// The shadow moves right by Width and lowers Top and Bottom by Height. For
						// example, offset (4, 3) on Left 0, Right 100, Top 50, Bottom 0 gives Left
						// 4, Right 104, Top 47, Bottom -3.
						r.Left += shadowOffset.Width;
						r.Right += shadowOffset.Width;
						r.Top -= shadowOffset.Height;
						r.Bottom -= shadowOffset.Height;
						result = result.CombineL(r);
					}
					{
						// Extend according to pen
						result.Left = (int)System.Math.Floor(result.Left - _pen.Size / 2);
						result.Right = (int)System.Math.Floor(result.Right + _pen.Size / 2);
						result.Top = (int)System.Math.Floor(result.Top + _pen.Size / 2);
						result.Bottom = (int)System.Math.Floor(result.Bottom - _pen.Size / 2); // Y axis
					}
					return result;
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
		}
		
		#endregion
		
		/// <summary>
		/// Runs inside the caller's transaction ta and takes no lock of its own. The cast throws
		/// InvalidCastException if original is not a DrawnLayoutElement.
		/// </summary>
		internal override void CloneFormat(LayoutElement original, Transaction ta)
		{
			base.CloneFormat(original, ta);

			EventHub.FireEvent(ta, this, EventHub.EventType.PenChanged, false);
			EventHub.FireEvent(ta, this, EventHub.EventType.ShadowChanged, false);
			ta.SaveObjectMemento(this);
			// The pen is copied with Clone(), while the shadow value is assigned directly.
			_pen = ((DrawnLayoutElement)original)._pen.Clone();
			_shadow = ((DrawnLayoutElement)original)._shadow;
			EventHub.FireEvent(ta, this, EventHub.EventType.PenChanged, true);
			EventHub.FireEvent(ta, this, EventHub.EventType.ShadowChanged, true);
			
		}
		
		
	}
	
}
