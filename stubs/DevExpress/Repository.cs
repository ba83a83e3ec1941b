// Stand-in for DevExpress.XtraEditors.Repository: the Properties objects of the editors. Each
// tells its editor through Changed when a setting that the editor shows is set.
using System;
using System.ComponentModel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem : ISupportInitialize
    {
        private BorderStyles borderStyle;
        private bool readOnly;

        public event EventHandler Changed;

        public string Name { get; set; } = string.Empty;

        public BorderStyles BorderStyle
        {
            get { return borderStyle; }
            set { borderStyle = value; OnChanged(); }
        }

        public bool ReadOnly
        {
            get { return readOnly; }
            set { readOnly = value; OnChanged(); }
        }

        protected void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        private string nullText = string.Empty;
        private string nullValuePrompt = string.Empty;
        private bool nullValuePromptShowForEmptyValue;

        public string NullText { get { return nullText; } set { nullText = value; OnChanged(); } }
        public string NullValuePrompt { get { return nullValuePrompt; } set { nullValuePrompt = value; OnChanged(); } }
        public bool NullValuePromptShowForEmptyValue { get { return nullValuePromptShowForEmptyValue; } set { nullValuePromptShowForEmptyValue = value; OnChanged(); } }
        public bool HideSelection { get; set; } = true;
        public MaskProperties Mask { get; } = new MaskProperties();
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public FormatInfo EditFormat { get; } = new FormatInfo();
    }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
        public TextEditStyles TextEditStyle { get; set; }
    }

    public class RepositoryItemTimeEdit : RepositoryItemButtonEdit
    {
    }

    public class RepositoryItemLookUpEdit : RepositoryItemButtonEdit
    {
        private object dataSource;
        private string displayMember = string.Empty;

        public object DataSource { get { return dataSource; } set { dataSource = value; OnChanged(); } }
        public string ValueMember { get; set; } = string.Empty;
        public string DisplayMember { get { return displayMember; } set { displayMember = value; OnChanged(); } }
        public LookUpColumnInfoCollection Columns { get; } = new LookUpColumnInfoCollection();
        public int PopupWidth { get; set; }
        public bool ShowHeader { get; set; } = true;
        public int AutoSearchColumnIndex { get; set; }
        public SearchMode SearchMode { get; set; }
        public ShowDropDown ShowDropDown { get; set; } = ShowDropDown.SingleClick;
    }

    public class RepositoryItemDateEdit : RepositoryItemButtonEdit
    {
        public DateTime MinValue { get; set; } = DateTime.MinValue;
        public RepositoryItemTimeEdit VistaTimeProperties { get; } = new RepositoryItemTimeEdit();
    }

    public class RepositoryItemPictureEdit : RepositoryItem
    {
    }
}
