using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Base
{
    /// <summary>
    /// Modal editor that lets the user edit a string dictionary in a dialog
    /// </summary>
    public class DictionaryEditor : UITypeEditor
    {
        public DictionaryEditor()
        {
        }

        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Works on a copy in the dialog. Returning null when no editor service exists
        /// hands null back to the property grid as the new value; on cancel the original value is kept.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (editorService == null)
                return null;

            DictionaryEditorForm editorForm = new DictionaryEditorForm((Dictionary<string, string>)value);
            if (editorService.ShowDialog(editorForm) == DialogResult.OK)
                return editorForm.Dictionary;

            return value;
        }
    }
}
