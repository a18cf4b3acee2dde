/*
 * Builds WPF DataGrid columns in code, either a text column or a combo-box column whose choices
 * come from an enum or a string array. Both kinds follow the same steps. The header falls back to
 * the localized text for columnKey, and the binding path is either an indexed Record entry or
 * columnKey itself. An optional converter is attached, and the width is applied only when it is
 * positive. The two enum overloads of CreateComboboxColumns hand their work to the string-array
 * overload.
 */
using DRASATIX.WPF.Tools.Language;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DRASATIX.WPF.Tools.Controls.DataGrid
{
    public class ColumnCreator
    {
        public static DataGridTextColumn CreateTextColumns(int recordIndex, string columnKey, IValueConverter converter = null, string header = null, bool isReadOnly = false, int width = -1, Visibility visibility = Visibility.Visible)
        {
            // A null or empty header is replaced by the text LanguageMan returns for columnKey, so
            // passing only columnKey is enough for a labelled column.
            header = string.IsNullOrEmpty(header) ? LanguageMan.Instance.GetText(columnKey) : header;

            Binding columnBinding = null;
            // A non-negative recordIndex binds into the row's Record collection, so recordIndex 2
            // gives the path "Record[2].Value". A negative index, such as the -1 a caller may
            // pass, binds straight to the property named by columnKey.
            if (recordIndex >= 0)
            {
                columnBinding = new Binding(string.Format("Record[{0}].Value", recordIndex));
            }
            else
            {
                columnBinding = new Binding(columnKey);
            }

            if (converter != null)
            {
                columnBinding.Converter = converter;
            }

            DataGridTextColumn column = new DataGridTextColumn
            {
                Header = header,
                Binding = columnBinding,
                Visibility = visibility,
                IsReadOnly = isReadOnly
            };

            // The default width of -1, or zero, leaves the column's width untouched; a positive
            // int becomes a fixed pixel width.
            if (width > 0)
            {
                column.Width = width;
            }

            return column;
        }

        public static DataGridComboBoxColumn CreateComboboxColumns(int recordIndex, string columnKey, Type enumType, string header = null, bool isReadOnly = false, int width = -1, Visibility visibility = Visibility.Visible)
        {
            // Enum member names are used as the items unchanged, with no localization and no
            // converter.
            string[] names = Enum.GetNames(enumType);
            return CreateComboboxColumns(recordIndex, columnKey, names, null, header, isReadOnly, width, visibility);
        }

        public static DataGridComboBoxColumn CreateComboboxColumns(int recordIndex, string columnKey, Type enumType, IValueConverter converter, string header = null, bool isReadOnly = false, int width = -1, Visibility visibility = Visibility.Visible)
        {
            // Each enum name goes through LanguageMan, so the items are the translated texts in
            // enum order, and the converter maps between them and the bound value.
            string[] names = Enum.GetNames(enumType);
            List<string> localizedNames = new List<string>();
            foreach (string name in names)
            {
                localizedNames.Add(LanguageMan.Instance.GetText(name));
            }
            return CreateComboboxColumns(recordIndex, columnKey, localizedNames.ToArray(), converter, header, isReadOnly, width, visibility);
        }

        public static DataGridComboBoxColumn CreateComboboxColumns(int recordIndex, string columnKey, string[] items, IValueConverter converter, string header = null, bool isReadOnly = false, int width = -1, Visibility visibility = Visibility.Visible)
        {
            header = string.IsNullOrEmpty(header) ? LanguageMan.Instance.GetText(columnKey) : header;

            Binding columnBinding = null;
            if (recordIndex >= 0)
            {
                columnBinding = new Binding(string.Format("Record[{0}].Value", recordIndex));
            }
            else
            {
                columnBinding = new Binding(columnKey);
            }

            if (converter != null)
            {
                columnBinding.Converter = converter;
            }

            DataGridComboBoxColumn column = new DataGridComboBoxColumn
            {
                Header = header,
                ItemsSource = items,
                TextBinding = columnBinding,
                Visibility = visibility,
                IsReadOnly = isReadOnly
            };

            if (width > 0)
            {
                column.Width = width;
            }

            return column;
        }
    }
}
