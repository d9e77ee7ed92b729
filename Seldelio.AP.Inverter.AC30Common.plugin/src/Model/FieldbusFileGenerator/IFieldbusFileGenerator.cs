/*
 * Contracts for a fieldbus file generator, which has a name, a list of versions with one selected,
 * boolean options with tooltips, and a Generate call.
 */
using System;
using System.Collections.Generic;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.FieldbusFileGenerator
{
    public interface IFieldbusFileGenerator
    {
        string Name { get; }
        List<Version> AvailableVersions { get; }
        List<IFieldbusOption> Options { get; }
        Version SelectedVersion { get; set; }
        void Generate();
    }

    public interface IFieldbusOption
    {
        string OptionName { get; }
        string OptionToolTip { get; }
        bool OptionValue { get; }
    }
}
