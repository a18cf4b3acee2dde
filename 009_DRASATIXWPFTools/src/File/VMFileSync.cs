/*
 * View model that pairs a FileHandling model with the columns to display, each column given by a
 * property name, a label and a text alignment. When no column list is passed, the constructor
 * fills a default list whose property names and labels come from nameof on Model.FileDialogResult
 * members.
 */
using System.Collections.Generic;
using System.Windows;

namespace DRASATIX.WPF.Tools.File
{
    public class VMFileSync
    {
        public class ColumnProperty
        {
            public string PropertyName {get;set;}

            public string Label { get; set; }
            public TextAlignment TextAlignment { get; set; }
        }
        public List<ColumnProperty> ColumnPropertiesToShow { get; set; } = new List<ColumnProperty>();

        /// <summary>
        /// Kept private so instances can only be built with a model.
        /// </summary>
        private VMFileSync() { }
        public VMFileSync(FileHandling model, List<ColumnProperty> columnsToShow = null) {
            Model = model;
            if (columnsToShow == null)
            {
                // Both variables now point to the same list, so filling ColumnPropertiesToShow
                // fills columnsToShow, and the assignment below keeps it.
                columnsToShow = ColumnPropertiesToShow;
                // nameof yields only the final identifier, such as "Party", and needs no Model
                // instance; TextAlignment keeps its default value, Left.
                ColumnPropertiesToShow.Add(new ColumnProperty() { PropertyName = nameof(this.Model.FileDialogResult.Party), Label = nameof(this.Model.FileDialogResult.Party) });
                ColumnPropertiesToShow.Add(new ColumnProperty() { PropertyName = nameof(this.Model.FileDialogResult.State), Label = nameof(this.Model.FileDialogResult.State) });
                ColumnPropertiesToShow.Add(new ColumnProperty() { PropertyName = nameof(this.Model.FileDialogResult.FileDate), Label = nameof(this.Model.FileDialogResult.FileDate) });
                ColumnPropertiesToShow.Add(new ColumnProperty() { PropertyName = nameof(this.Model.FileDialogResult.Actuality), Label = nameof(this.Model.FileDialogResult.Actuality) });
                ColumnPropertiesToShow.Add(new ColumnProperty() { PropertyName = nameof(this.Model.FileDialogResult.FileName), Label = nameof(this.Model.FileDialogResult.FileName) });

                ColumnPropertiesToShow.Add(new ColumnProperty() { PropertyName = nameof(this.Model.FileDialogResult.Directory), Label = nameof(this.Model.FileDialogResult.Directory) });
                ColumnPropertiesToShow.Add(new ColumnProperty() { PropertyName = nameof(this.Model.FileDialogResult.Path), Label = nameof(this.Model.FileDialogResult.Path) });

                ColumnPropertiesToShow.Add(new ColumnProperty() { PropertyName = nameof(this.Model.FileDialogResult.Path), Label = nameof(this.Model.FileDialogResult.Path) });
                ColumnPropertiesToShow.Add(new ColumnProperty() { PropertyName = nameof(this.Model.FileDialogResult.FileName), Label = nameof(this.Model.FileDialogResult.FileName) });
            }
            // A caller's list is stored as given, not copied, so later changes to it show up here.
            ColumnPropertiesToShow = columnsToShow;
        }
        public FileHandling Model { get; set; }
    }
}
