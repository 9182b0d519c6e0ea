/*
 * Pairs a project resource type, fixed by the constructor, with a byte array that stays null until
 * Data is assigned; the Serializable attribute lets the whole object go through .NET
 * serialization.
 */
using System;
using SymeLor.GeoMarketing.Api;


namespace SymeLor.GeoMarketing.Gui {
    [Serializable]
    internal class ProjectResourceClipboardObject {
        private ProjectResourceType _ResourceType;
        private byte[] _Data;
        public ProjectResourceClipboardObject(ProjectResourceType rt) {
            _ResourceType = rt;
        }
        public ProjectResourceType ResourceType {
            get {
                return _ResourceType;
            }
        }
        public byte[] Data {
            get {
                return _Data;
            }
            set {
                _Data = value;
            }
        }
    }
}
