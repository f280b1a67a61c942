// Stand-in for the host tool's parts: its variable framework, the legacy description wrapper and
// the bus decoder's CAN model. A container stands for one variable description file.
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using torneTec.Common.BasicVarDesc;
using torneTec.Common.VariableFramework.RasterService.Interfaces.Provider;
using torneTec.Common.VariableFramework.VariableDescriptionModel;
using torneTec.ControlDesk.BusDecoder.VariableFrameworkBusModel;
using torneTec.ControlDesk.Devices.Raster;

namespace torneTec.Common.VariableFramework.VariableDescriptionModel
{
    public interface IVariableDescriptionContainer
    {
        string FilePath { get; }
    }

    public class VariableDescriptionContainer : IVariableDescriptionContainer
    {
        public VariableDescriptionContainer(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }
    }

    public interface IVariableDescription
    {
        IVariableDescriptionContainer Container { get; }
    }
}

namespace torneTec.Common.BasicVarDesc
{
    public interface IVDVariableDescription
    {
        string FileName { get; }
    }
}

namespace torneTec.ControlDesk.VariablesManagement.LegacyVarDescWrapper
{
    public class LegacyVarDescFacade
    {
        public IVDVariableDescription AddVariableDescription(IVariableDescriptionContainer container)
        {
            return new LegacyDescription(new ModernDescription(container));
        }

        public IVariableDescription GetModernForLegacy(IVDVariableDescription legacy)
        {
            return ((LegacyDescription)legacy).Modern;
        }

        private class ModernDescription : IVariableDescription
        {
            public ModernDescription(IVariableDescriptionContainer container)
            {
                Container = container;
            }

            public IVariableDescriptionContainer Container { get; }
        }

        private class LegacyDescription : IVDVariableDescription
        {
            public LegacyDescription(IVariableDescription modern)
            {
                Modern = modern;
            }

            public IVariableDescription Modern { get; }

            public string FileName
            {
                get { return Modern.Container.FilePath; }
            }
        }
    }
}

namespace torneTec.Common.VariableFramework.RasterService.Interfaces.Provider
{
    public interface IRasterProvider
    {
        IVariableDescriptionContainer Container { get; }
    }
}

namespace torneTec.Common.VariableFramework.RasterService.Provider.OnChange
{
    public class OnChangeRasterProvider : IRasterProvider
    {
        public OnChangeRasterProvider(IVariableDescriptionContainer container)
        {
            Container = container;
        }

        public IVariableDescriptionContainer Container { get; }
    }
}

namespace torneTec.ControlDesk.Devices.Raster
{
    /// <summary>
    /// What the DAQ processor measures with: a variable description and its raster provider.
    /// </summary>
    public interface IVariableDescriptionProvider
    {
        IVariableDescription VariableDescription { get; set; }
        IRasterProvider RasterProvider { get; set; }
    }
}

namespace torneTec.ControlDesk.BusDecoder.VariableFrameworkBusModel.Raster
{
    public static class VariableDescriptionProviderFactory
    {
        public static IVariableDescriptionProvider CreateVariableDescriptionProvider()
        {
            return new VariableDescriptionProvider();
        }

        public static IRasterProvider CreateRasterProvider(IVariableDescription variableDescription)
        {
            return new VariableDescriptionRasterProvider(variableDescription);
        }

        private class VariableDescriptionProvider : IVariableDescriptionProvider
        {
            public IVariableDescription VariableDescription { get; set; }

            public IRasterProvider RasterProvider { get; set; }
        }
    }

    /// <summary>
    /// The raster provider of one variable description.
    /// </summary>
    public class VariableDescriptionRasterProvider : IRasterProvider
    {
        public VariableDescriptionRasterProvider(IVariableDescription variableDescription)
        {
            VariableDescription = variableDescription;
        }

        public IVariableDescription VariableDescription { get; }

        public IVariableDescriptionContainer Container
        {
            get { return VariableDescription.Container; }
        }
    }
}

namespace torneTec.ControlDesk.BusDecoder.VariableFrameworkBusModel
{
    /// <summary>
    /// The bus decoder's CAN model: reads the format and the cluster's bus type from the file.
    /// </summary>
    public class CanBusModel
    {
        public bool ImporterSupportsFibexAndAutosar(IVDVariableDescription description)
        {
            var root = ReadRoot(description);
            return root != null && (root.Name.LocalName == "FIBEX" || root.Name.LocalName == "AUTOSAR");
        }

        public bool ClusterIsOfCorrectBusType(IVDVariableDescription description)
        {
            var elements = ReadRoot(description)?.Descendants() ?? Enumerable.Empty<XElement>();
            // AUTOSAR names the cluster by its bus; FIBEX gives the bus as the cluster's protocol.
            return elements.Any(e => e.Name.LocalName == "CAN-CLUSTER") ||
                   elements.Where(e => e.Name.LocalName == "CLUSTER").Elements()
                           .Any(e => e.Name.LocalName == "PROTOCOL" && e.Value.Trim() == "CAN");
        }

        private static XElement ReadRoot(IVDVariableDescription description)
        {
            try
            {
                return XDocument.Load(description.FileName).Root;
            }
            catch (XmlException)
            {
                return null;
            }
        }
    }
}

namespace torneTec.ControlDesk.VariablesManagement.GenericFSDataAccess.Classes
{
    public class FSDataAccess
    {
        public CanBusModel Can { get; } = new CanBusModel();
    }
}
