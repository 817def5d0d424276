/*
 * Serializable snapshot of the shared connection list and XML path in ProgramConfigData: Save
 * copies the live values into this object and Load writes them back, so the settings can pass
 * through serialization.
 */
using System;
using System.Collections.Generic;

namespace AutoEthernetAnalyser
{
    [Serializable]
    public class P2_ProgramData
    {
        public List<string> actualConnection;
        public string xmlPath { get; set; }

        public P2_ProgramData()
        {
            actualConnection = new List<string>();
        }

        public void Save()
        {
            // Clearing first makes the snapshot replace earlier saved entries instead of extending
            // them.
            actualConnection.Clear();
            for (int i = 0; i < ProgramConfigData.actualConnection.Count; i++)
            {
                actualConnection.Add(ProgramConfigData.actualConnection[i]);
            }
            xmlPath = ProgramConfigData.xmlPath;
        }
        public void Load()
        {
            ProgramConfigData.actualConnection.Clear();
            for (int i = 0; i < actualConnection.Count; i++)
            {
                ProgramConfigData.actualConnection.Add(actualConnection[i]);
            }
            ProgramConfigData.xmlPath = xmlPath;
        }

    }
}
