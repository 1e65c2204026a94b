/*
 * Parses the embedded TGIPatch bytes as XML, returns early if they are empty or the root has no
 * children, then loads the target file and merges the patch into it recursively. PatchNode matches
 * children by case-insensitive name and applies each element's PatchAction, read through
 * GetPatchAction. New nodes are imported with that attribute stripped by RemoveAttributeRecursive,
 * and the merged document replaces the file after the backup rotation.
 */
namespace UpdaterApp {
    using System;
    using System.IO;
    using System.Xml;
    using Jalvador.HMI.Support;

    /// <summary>
    /// Merges the embedded XML patch into JalvadorConfig.tgi in the given directory, keeping one backup
    /// as JalvadorConfig.tgi.old.
    /// </summary>
    internal class TGIPatcher {
        private const string TGI_FILENAME = "JalvadorConfig.tgi";
        private const string TGI_XML_TAG = "JalvadorEngineConfig";
        private const string xmlTagAction = "PatchAction";

        public static void PatchFile(string filePath) {

            // An empty resource means there is no patch, so the target file is neither opened nor
            // logged.
            if (Payload.TGIPatch.Length == 0) {
                return;
            }

            XmlDocument patchDoc = new XmlDocument();
            // With no resolver, external references such as DTDs are not fetched while loading.
            patchDoc.XmlResolver = null;
            using (MemoryStream ms = new MemoryStream(Payload.TGIPatch)) {
                patchDoc.Load(ms);
                ms.Close();
            }

            if ((patchDoc.DocumentElement == null) || (!patchDoc.DocumentElement.HasChildNodes)) {
                return;
            }

            string tgiFile = Path.Combine(filePath, TGI_FILENAME);
            JalvadorLogger.WriteLine("Updating {0} ...", tgiFile);
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(tgiFile);

            if (patchDoc.DocumentElement != null) {
                // Root names are not compared: the patch root is applied to whatever root the
                // target has.
                PatchNode(doc.DocumentElement, patchDoc.DocumentElement);

                string backupTGIFile = tgiFile + ".old";
                if (File.Exists(backupTGIFile)) {
                    File.Delete(backupTGIFile);
                    JalvadorLogger.WriteLine("Old backup removed{0}", backupTGIFile);
                }

                if (File.Exists(tgiFile)) {
                    // The move frees the original name, so Save writes a new file there while the
                    // pre-patch content survives as .old.
                    File.Move(tgiFile, backupTGIFile);
                    JalvadorLogger.WriteLine("Backup created {0}", backupTGIFile);
                }

                doc.Save(tgiFile);
            }
            JalvadorLogger.WriteLine("{0} updated.", tgiFile);
        }

        public enum ActionType {
            Overwrite,
            OverwriteExisting,
            Remove
        }

        private static void PatchNode(XmlNode node, XmlNode patch) {
            // Comments in the target are never patched or removed.
            if (node is XmlComment) {
                return;
            }

            ActionType action = GetPatchAction(patch);

            if (action == ActionType.Remove) {
                node.ParentNode.RemoveChild(node);
                return;
            }

            // Elements have a null Value, so only text-like content is copied: patch
            // <Port>5000</Port> reaches target <Port>4000</Port>, recurses into its #text child
            // and sets it to 5000.
            if (patch.Value != null) {
                node.Value = patch.Value;
            }

            // Snapshot of the current children, so removals and appends below do not shift the
            // nodes being searched.
            XmlNode[] childNodes = new XmlNode[node.ChildNodes.Count];

            int j = 0;
            foreach (XmlNode n in childNodes) {
                childNodes[j] = node.ChildNodes.Item(j);
                ++j;
            }

            foreach (XmlNode p in patch.ChildNodes) {
                bool matched = false;
                foreach (XmlNode n in childNodes) {
                    // The parent check skips children already removed in this loop. Only the first
                    // same-name child is patched, so with two <Item> targets, one patch <Item>
                    // changes just the first. Attributes are not child nodes, so existing
                    // attributes are not merged.
                    if (n.ParentNode == node && String.Compare(n.Name, p.Name, true) == 0) {
                        PatchNode(n, p);
                        matched = true;
                        break;
                    }
                }
                // Unmatched patch nodes are added only for Overwrite, which includes having no
                // PatchAction; unmatched OverwriteExisting and Remove entries are ignored.
                if (!matched && (GetPatchAction(p) == ActionType.Overwrite)) {
                    XmlNode newNode = node.OwnerDocument.ImportNode(p, true);
                    RemoveAttributeRecursive(newNode, xmlTagAction);
                    node.AppendChild(newNode);
                }

            }
        }

        /// <summary>
        /// If the node has attribute(xmlTagAction) is present then return their values else return Overwrite.
        /// </summary>
        /// <param name="node">XmlNode</param>
        /// <returns>appropriate value based on this list={Overwrite,OverwriteExisting,Remove}</returns>
        private static ActionType GetPatchAction(XmlNode node) {
            XmlElement element = node as XmlElement;
            if (element != null) {
                string val = element.GetAttribute(xmlTagAction);
                if (!String.IsNullOrEmpty(val)) {
                    // Matching is case-insensitive, so "remove" works; a value naming no
                    // ActionType makes Enum.Parse throw, which aborts before anything is saved.
                    return (ActionType)Enum.Parse(typeof(ActionType), val, true);
                }
            }
            // Text nodes and elements without the attribute default to Overwrite.
            return ActionType.Overwrite;
        }

        /// <summary>
        /// Removes an attribute recursivly from an Xml Node
        /// </summary>
        /// <param name="n">XmlNode</param>
        /// <param name="attributeName">AttributeName to be removed from n</param>
        private static void RemoveAttributeRecursive(XmlNode n, string attributeName) {
            XmlElement elem = n as XmlElement;
            if (elem != null && elem.HasAttributes) {
                elem.Attributes.RemoveNamedItem(attributeName);
            }

            if (n.HasChildNodes) {
                foreach (XmlNode child in n.ChildNodes) {
                    RemoveAttributeRecursive(child, attributeName);
                }
            }
        }
    }
}
