// Stand-in for the geodata access API: the connection manager (OSGeo.FDO, OSGeo.FDO.ClientServices),
// connections (OSGeo.FDO.Connections) and the provider's exception (OSGeo.FDO.Common). The one
// provider, "OSGeo.SHP", reads and writes shapefiles in the folder (or of the .shp file) named by
// DefaultFileLocation in the connection string; a feature class is one shapefile.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OSGeo.FDO.Commands;

namespace OSGeo.FDO
{
    public interface IConnectionManager : IDisposable
    {
        Connections.IConnection CreateConnection(string providerName);
    }
}

namespace OSGeo.FDO.Common
{
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }
    }
}

namespace OSGeo.FDO.ClientServices
{
    public static class FeatureAccessManager
    {
        public static IConnectionManager GetConnectionManager()
        {
            return new ConnectionManager();
        }

        private class ConnectionManager : IConnectionManager
        {
            public Connections.IConnection CreateConnection(string providerName)
            {
                // This stub accepts only this exact provider name. FDO's manager creates a
                // connection for any provider registered in its provider list.
                if (providerName != "OSGeo.SHP")
                {
                    throw new Common.Exception("Provider not found: " + providerName);
                }
                return new Connections.ShpConnection();
            }

            public void Dispose()
            {
            }
        }
    }
}

namespace OSGeo.FDO.Connections
{
    public interface IConnection : IDisposable
    {
        string ConnectionString { get; set; }
        void Open();
        void Close();
        ICommand CreateCommand(CommandType commandType);
    }

    internal class ShpConnection : IConnection
    {
        private readonly Dictionary<string, List<ShpFeature>> _inserted = new Dictionary<string, List<ShpFeature>>();
        private string _folder;

        public string ConnectionString { get; set; }

        /// <summary>The .shp file named by the connection string, when it names a file.</summary>
        internal string FileName { get; private set; }

        public void Open()
        {
            string location = (ConnectionString ?? "").Split(';')
                .Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2 && p[0].Trim() == "DefaultFileLocation")
                .Select(p => p[1].Trim()).FirstOrDefault() ?? "";
            FileName = Path.GetExtension(location).Equals(".shp", StringComparison.OrdinalIgnoreCase) ? location : null;
            _folder = FileName == null ? location : Path.GetDirectoryName(Path.GetFullPath(location));
            if (!Directory.Exists(_folder) || (FileName != null && !File.Exists(FileName)))
            {
                throw new Common.Exception("Unable to open " + location);
            }
        }

        /// <summary>Writes the features inserted since the connection opened.</summary>
        public void Close()
        {
            foreach (KeyValuePair<string, List<ShpFeature>> inserted in _inserted)
            {
                ShpStore.Append(PathOf(inserted.Key), inserted.Value);
            }
            _inserted.Clear();
        }

        public ICommand CreateCommand(CommandType commandType)
        {
            switch (commandType)
            {
                case CommandType.ApplySchema: return new Commands.Schema.ApplySchemaCommand(this);
                case CommandType.Insert: return new Commands.Feature.InsertCommand(this);
                case CommandType.Select: return new Commands.Feature.SelectCommand(this);
                default: throw new Common.Exception("Command not supported: " + commandType);
            }
        }

        internal string PathOf(string className)
        {
            if (_folder == null)
            {
                throw new Common.Exception("The connection is not open.");
            }
            return Path.Combine(_folder, className + ".shp");
        }

        internal void AddInserted(string className, ShpFeature feature)
        {
            if (!_inserted.TryGetValue(className, out List<ShpFeature> features))
            {
                _inserted[className] = features = new List<ShpFeature>();
            }
            features.Add(feature);
        }

        public void Dispose()
        {
            Close();
        }
    }
}
