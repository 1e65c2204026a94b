/*
 * Stores, restores, moves and deletes a document's XML in an XmlRegistry under a key built as
 * Document_{hibernationKey}_{displayName}. For example, hibernation key Chart and item name Axis1
 * give Document_Chart_Axis1. The name comes from the project item that is the DataContext of the
 * document's container.
 */
using System.Xml.Linq;

namespace Jalvador.SharedLibrary
{
	public class DocumentContentSerializerBase : IDocumentContentSerializer
	{
		public DocumentContentSerializerBase(string hibernationKey)
		{
			_hibernationKey = hibernationKey;
		}

		/// <summary>
		/// The key is derived by following document, then Container.DataContext, then IProjectItem,
		/// then DisplayName. A data context that is not a project item gives an empty key.
		/// </summary>
		protected virtual string GenerateHibernationIdFor(IDocumentControl content)
		{
			if (content != null)
			{
				IProjectItem item;
				var container = content.Container;
				var node = container.DataContext;
				item = node as IProjectItem;
				if (item != null)
				{
					return GenerateHibernationIdFor(item);
				}
			}
			return string.Empty;
		}

		private string GenerateHibernationIdFor(IProjectItem item)
		{
			if (item != null)
			{
				return GenerateHibernationIdFor(item.DisplayName);
			}
			return string.Empty;
		}

		/// <summary>
		/// An empty or null name gives an empty key, which every caller treats as nothing to store,
		/// load or remove.
		/// </summary>
		protected string GenerateHibernationIdFor(string itemName)
		{
			if (!string.IsNullOrEmpty(itemName))
			{
				return string.Format("{0}_{1}_{2}", _keyDocument, _hibernationKey, itemName);
			}
			return string.Empty;
		}

		private readonly string _hibernationKey;

		/// <summary>
		/// A null result from ToXml removes the stored entry instead of keeping the earlier one.
		/// </summary>
		public virtual void Serialize(XmlRegistry registry, IDocumentControl document)
		{
			string key = GenerateHibernationIdFor(document);
			if (!string.IsNullOrEmpty(key) && registry != null)
			{
				XElement documentElement = document.ToXml(_keyDocument);
				if (documentElement != null)
				{
					registry.SetXmlContent(key, documentElement);
				}
				else
				{
					registry.RemoveXmlContent(key);
				}
			}
		}

		/// <summary>
		/// Reads the Document child of the stored root and hands it to FromXml; with no key, entry
		/// or child, the document is left unchanged.
		/// </summary>
		public virtual void Deserialize(XmlRegistry registry, IDocumentControl document)
		{
			string key = GenerateHibernationIdFor(document);
			if (!string.IsNullOrEmpty(key))
			{
				XElement rootElement = registry.GetXmlContent(key);
				if (rootElement != null)
				{
					XElement documentElement = rootElement.Element(_keyDocument);
					if (documentElement != null)
					{
						document.FromXml(documentElement);
					}
				}
			}
		}

		public const string _keyDocument = "Document";

		/// <summary>
		/// Moves the Document child from the old name's key to the key for newName, keeping the
		/// same hibernation key in the prefix.
		/// </summary>
		public virtual void RenameItemsContent(XmlRegistry registry, IItemBase item, string newName)
		{
			string key = GenerateHibernationIdFor(item as IProjectItem);
			if (!string.IsNullOrEmpty(key))
			{
				XElement rootElement = registry.GetXmlContent(key);
				if (rootElement != null)
				{
					XElement documentElement = rootElement.Element(_keyDocument);
					registry.RemoveXmlContent(key);
					key = GenerateHibernationIdFor(newName);
					registry.SetXmlContent(key, documentElement);
				}
			}
		}

		/// <summary>
		/// Removes the entry only when one is stored under the item's key.
		/// </summary>
		public virtual void DeleteItemsContent(XmlRegistry registry, IItemBase item)
		{
			string key = GenerateHibernationIdFor(item as IProjectItem);
			if (!string.IsNullOrEmpty(key))
			{
				XElement rootElement = registry.GetXmlContent(key);
				if (rootElement != null)
				{
					registry.RemoveXmlContent(key);
				}
			}
		}
	}
}
