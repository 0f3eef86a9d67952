// Stand-in for Autodesk Revit's API (Revit cannot be had here): dynamic model updaters.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class AddInId
    {
        /// <summary>
        /// The guid is dropped in this stub; Revit keeps it and returns it from GetGUID.
        /// </summary>
        public AddInId(Guid val) { }
    }

    public class UpdaterId
    {
        /// <summary>
        /// The add-in id is dropped here; Revit returns it from GetAddInId.
        /// </summary>
        public UpdaterId(AddInId addInId, Guid guid) { Guid = guid; }

        public Guid Guid { get; }
    }

    public enum ChangePriority
    {
        InteriorFinishes = 4,
        MEPAccessoriesFittingsSegmentsWires = 7,
    }

    public class ChangeType
    {
        readonly string name;

        ChangeType(string name) { this.name = name; }

        internal static readonly ChangeType Addition = new ChangeType("Addition");
        internal static readonly ChangeType Deletion = new ChangeType("Deletion");
        internal static readonly ChangeType Geometry = new ChangeType("Geometry");
        internal static readonly ChangeType Any = new ChangeType("Any");

        public override string ToString() { return name; }
    }

    public interface IUpdater
    {
        void Execute(UpdaterData data);
        string GetAdditionalInformation();
        ChangePriority GetChangePriority();
        UpdaterId GetUpdaterId();
        string GetUpdaterName();
    }

    /// <summary>what changed in the document; the host hands it to the updater whose triggers the change met</summary>
    public class UpdaterData
    {
        readonly Document document;
        readonly ICollection<ElementId> added, deleted, modified;

        public UpdaterData(Document document, ICollection<ElementId> added, ICollection<ElementId> deleted, ICollection<ElementId> modified)
        {
            this.document = document;
            this.added = added;
            this.deleted = deleted;
            this.modified = modified;
        }

        public Document GetDocument() { return document; }
        public ICollection<ElementId> GetAddedElementIds() { return added; }
        public ICollection<ElementId> GetDeletedElementIds() { return deleted; }
        public ICollection<ElementId> GetModifiedElementIds() { return modified; }
    }

    public static class UpdaterRegistry
    {
        /// <summary>the registered updaters, by updater guid, with their triggers</summary>
        public static readonly Dictionary<Guid, KeyValuePair<IUpdater, List<KeyValuePair<ElementFilter, ChangeType>>>> Updaters
            = new Dictionary<Guid, KeyValuePair<IUpdater, List<KeyValuePair<ElementFilter, ChangeType>>>>();

        public static void RegisterUpdater(IUpdater updater, bool isOptional)
        {
            // isOptional is ignored in this stub; Revit uses it to decide whether opening a
            // document changed by the updater warns when the updater is absent.
            Guid g = updater.GetUpdaterId().Guid;
            if (Updaters.ContainsKey(g))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The updater is already registered.");
            }
            Updaters[g] = new KeyValuePair<IUpdater, List<KeyValuePair<ElementFilter, ChangeType>>>(updater, new List<KeyValuePair<ElementFilter, ChangeType>>());
        }

        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change)
        {
            Updaters[id.Guid].Value.Add(new KeyValuePair<ElementFilter, ChangeType>(filter, change));
        }

        public static void UnregisterUpdater(UpdaterId id)
        {
            Updaters.Remove(id.Guid);
        }
    }
}
