using System;
using System.Windows;

namespace Jalvador.PlugIns.IECProjectProvider.Controls
{
    /// <summary>
    /// Drag and drop data of a function block: its name as text, which the native editors insert
    /// as a block where it is dropped, and the block name under its own format for WPF targets.
    /// </summary>
    public class FBDataObject : IDataObject
    {
        public static readonly string Format = typeof(FBDataObject).FullName;

        private readonly DataObject _data = new DataObject();

        public FBDataObject(string blockName)
        {
            BlockName = blockName;
            _data.SetData(DataFormats.Text, blockName);
            _data.SetData(Format, blockName);
        }

        public string BlockName { get; private set; }

        public object GetData(string format) { return _data.GetData(format); }
        public object GetData(Type format) { return _data.GetData(format); }
        public object GetData(string format, bool autoConvert) { return _data.GetData(format, autoConvert); }
        public bool GetDataPresent(string format) { return _data.GetDataPresent(format); }
        public bool GetDataPresent(Type format) { return _data.GetDataPresent(format); }
        public bool GetDataPresent(string format, bool autoConvert) { return _data.GetDataPresent(format, autoConvert); }
        public string[] GetFormats() { return _data.GetFormats(); }
        public string[] GetFormats(bool autoConvert) { return _data.GetFormats(autoConvert); }
        public void SetData(object data) { _data.SetData(data); }
        public void SetData(string format, object data) { _data.SetData(format, data); }
        public void SetData(Type format, object data) { _data.SetData(format, data); }
        public void SetData(string format, object data, bool autoConvert) { _data.SetData(format, data, autoConvert); }
    }
}
