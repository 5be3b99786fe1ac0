/*
 * Holds two small data types for result editing: a record of one point's index, frequency, Rs and
 * X, whose setters all go through the inherited SetProperty, and event arguments that carry a
 * measurement CSV file name.
 */
using System;
using CalcDCR;
using System.Collections.Concurrent;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using System.Windows;
using System.Linq.Expressions;
using System.Xml.Serialization;
using DS.Helper;
using static PowdImpedMeasApp.PageResultEdit;
using System.Xaml;
using OxyPlot.Wpf;

namespace PowdImpedMeasApp {
    // カーソル部の編集テーブルに表示する情報
    public class CREditCursorInfo : CNotificationObject {

        private int m_index;
        private double m_freq;
        private double m_rs;
        private double m_x;

        public int Index {
            get => m_index;
            // Each of the four setters passes its backing field by ref to SetProperty instead of
            // assigning it directly.
            set => SetProperty( ref m_index, value );
        }

        public double Frequency {
            get => m_freq;
            set => SetProperty( ref m_freq, value );
        }

        public double Rs {
            get => m_rs;
            set => SetProperty( ref m_rs, value );
        }

        public double X {
            get => m_x;
            set => SetProperty( ref m_x, value );
        }

    }

    public class REditEventArgs : EventArgs {
        public string MeasCsvFileName { get; set; }
        /// <summary>
        /// The file name is stored as given, with no check for null or empty.
        /// </summary>
        public REditEventArgs( string fileName ) {
            MeasCsvFileName = fileName;
        }
    }
}
