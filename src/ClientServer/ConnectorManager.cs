/*
 * Static holder for a ClassicConnector; it stays null until Init runs.
 */
using UnityEngine;

namespace ClientServer
{
    public static class ConnectorManager
    {
        public static ClassicConnector Connector { get; private set; }

        public static void Init()
        {
            Connector = new ClassicConnector();
        }
    }
}
