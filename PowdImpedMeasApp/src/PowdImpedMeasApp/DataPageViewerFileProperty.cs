/*
 * Properties of one node in the page viewer's file tree, with a three-state checkbox, the file
 * path and display name, a resistance value with its display text, and the loaded measurement
 * data. Setting IsChecked writes the state, then recomputes every ancestor from its children and
 * pushes the state down to all descendants, and finally tells the owning DataPageViewerFile when
 * the state actually changed. Propagation itself goes through IsCheckedWithoutUpdate, which only
 * stores the value and notifies, so a write to another node never starts a cascade of its own. The
 * Path setter derives Text, and the Value setter derives ValueStr.
 */
using System;
using System.Xml.Serialization;
using DS;

namespace PowdImpedMeasApp
{
    /// <summary>
    /// Pageビュワーファイルプロパティ情報
    /// </summary>
    public class DataPageViewerFileProperty : DataCommon<DataPageViewerFileProperty>, IDataHierarchyProperty<DataPageViewerFileProperty>
    {
		#region メンバ変数
		private bool m_isEnableChecked;
		private bool? m_isChecked;
		private string m_path;
		private string m_text;
		private double m_value;
		private string m_valueStr;
        private IDataMeasCsv m_measCsvData;
        private bool m_isREdit;
		#endregion

		#region プロパティ

		/// <summary>
		/// 所属する階層
		/// </summary>
		[XmlIgnore]
        public DataHierarchy<DataPageViewerFileProperty> Owner { get; set; }

		/// <summary>
		/// チェックボックスの有効化フラグ
		/// </summary>
		[XmlIgnore]
        public bool IsEnableChecked
		{
			get { return m_isEnableChecked; }
			set
			{
				m_isEnableChecked = value;
				NotifyPropertyChanged(nameof(IsEnableChecked));
			}
		}

		/// <summary>
		/// チェックボックスの状態
		/// </summary>
		[XmlIgnore]
        public bool? IsChecked
        {
            get { return m_isChecked; }
            set
            {
                bool? oldValue = m_isChecked;
                bool? newValue = value;

                // Nullable comparison treats null == null as equal; only a real change triggers
                // ChangedIsChecked, while notification and tree propagation run on every set.
                bool isUpdateSubFile = !(oldValue == newValue);

                m_isChecked = newValue;

                NotifyPropertyChanged(nameof(IsChecked));
                // The tree is made consistent before the owner is told, so listeners see the final
                // states of parents and children.
                UpdateIsChecked();

                if (isUpdateSubFile)
                {
                    ChangedIsChecked();
                }
            }
        }

		/// <summary>
		/// チェックボックスの状態
		/// </summary>
		[XmlIgnore]
        public bool? IsCheckedWithoutUpdate
        {
            // Raw access to the same field: it skips propagation and the owner notification, but
            // still raises the notification for IsChecked so bound checkboxes refresh.
            get { return m_isChecked; }
            set
            {
                m_isChecked = value;
                NotifyPropertyChanged(nameof(IsChecked));
            }
        }

		/// <summary>
		/// ファイルのパス
		/// </summary>
		public string Path
		{
			get { return m_path; }
			set
			{
				m_path = value;
				NotifyPropertyChanged(nameof(Path));
				// Setting Path always overwrites Text with the file name, so a Text set earlier is
				// lost.
				UpdatePath();
			}
		}

		/// <summary>
		/// ファイル名
		/// </summary>
		[XmlIgnore]
        public string Text
		{
			get { return m_text; }
			set
			{
				m_text = value;
				NotifyPropertyChanged(nameof(Text));
			}
		}

		/// <summary>
		/// 値
		/// </summary>
		public double Value
		{
			get { return m_value; }
			set
			{
				m_value = value;

                // UI側で表示単位がΩであり、現時点ではズレたとしても問題ないためΩを固定値として付与
				m_valueStr = m_value.ToString("000.000E+00") + " Ω";
				NotifyPropertyChanged(nameof(Value));
				NotifyPropertyChanged(nameof(ValueStr));
			}
		}

		/// <summary>
		/// 値
		/// </summary>
		public string ValueStr
		{
			get { return m_valueStr; }
			set
			{
				m_valueStr = value;
				NotifyPropertyChanged(nameof(ValueStr));
			}
		}

		/// <summary>
		/// 測定csvデータ
		/// </summary>
		[XmlIgnore]
        public object MeasCsvData
        {
			get { return m_measCsvData; }
			set
			{
				// Anything other than null or an IDataMeasCsv makes this cast throw
				// InvalidCastException.
				m_measCsvData = (IDataMeasCsv)value;
				NotifyPropertyChanged(nameof(MeasCsvData));
			}
		}

        /// <summary>
        /// 再編集中フラッグ
        /// </summary>
        public bool IsREdit
        {
            get { return m_isREdit; }
            set
            {
                m_isREdit = value;
                NotifyPropertyChanged(nameof(IsREdit));
            }
        }

        #endregion

        public override void Initialize()
        {
            IsEnableChecked = true;
            // The raw setter is used so that resetting does not run propagation or the owner
            // notification.
            IsCheckedWithoutUpdate = false;
            Path = string.Empty;
            Text = string.Empty;
            Value = 0.0;
            MeasCsvData = null;
            IsREdit = false;
        }

        public override void Copy(DataPageViewerFileProperty src)
        {
            IsEnableChecked = src.IsEnableChecked;
            // The propagating setter is used here, so copying can change this node's parents,
            // children and owner.
            IsChecked = src.IsChecked;
            // Text and ValueStr are assigned after Path and Value, so src's own strings replace
            // the derived ones.
            Path = src.Path;
            Text = src.Text;
            Value = src.Value;
            ValueStr = src.ValueStr;
            MeasCsvData = src.MeasCsvData;
            IsREdit = src.IsREdit;
        }

		public void UpdateIsChecked()
		{
			UpdateParentIsChecked(Owner);
			UpdateChildIsChecked(Owner);
		}

		// 親階層が存在する場合
		public void UpdateParentIsChecked(DataHierarchy<DataPageViewerFileProperty> src)
		{
			// 指定された階層がnullの場合
			if (src == null) return;

			// 親階層がnullの場合
			if (src.Parent == null) return;

			// 子階層が0以上存在する場合
			if (0 < src.Parent.Child.Count)
			{
				int nullCount = 0;
				int trueCount = 0;
				int falseCount = 0;
				for (int childNo = 0; childNo < src.Parent.Child.Count; childNo++)
				{
					// Children are read raw so that counting has no side effects.
					bool? isChecked = src.Parent.Child[childNo].Property.IsCheckedWithoutUpdate;
					if (isChecked == null)
					{
						nullCount++;
					}
					else if (isChecked == true)
					{
						trueCount++;
					}
					else
					{
						falseCount++;
					}
				}

				// For example, children true, true, false give null (mixed); the parent is only
				// true when every child is true and only false when every child is false.
				bool? parentChecked = null;
				if (trueCount == src.Parent.Child.Count)
					parentChecked = true;
				else if (falseCount == src.Parent.Child.Count)
					parentChecked = false;

				src.Parent.Property.IsCheckedWithoutUpdate = parentChecked;
			}

			// The recursion continues upward one level at a time until a node with no Parent is
			// reached.
			UpdateParentIsChecked(src.Parent);
		}

		// 子階層が存在する場合
		public void UpdateChildIsChecked(DataHierarchy<DataPageViewerFileProperty> src)
		{
			// 指定された階層がnullの場合
			if (src == null) return;

			// 子階層がnullの場合
			if (src.Child == null) return;

			for (int childNo = 0; childNo < src.Child.Count; childNo++)
			{
				// The node's state, including null, is copied to each child before that child's
				// own subtree, depth first.
				src.Child[childNo].Property.IsCheckedWithoutUpdate = src.Property.IsCheckedWithoutUpdate;
				UpdateChildIsChecked(src.Child[childNo]);
			}
		}

		public void ChangedIsChecked()
		{
			(Owner as DataPageViewerFile)?.OnNotifyChekedFilesChanged();
		}

		/// <summary>
		/// パスファイル名を更新する。
		/// </summary>
		private void UpdatePath()
		{
			// For example, "dir\a.csv" gives "a.csv"; a null Path gives a null Text.
			Text = System.IO.Path.GetFileName(Path);
		}
	}
}
