/*
 * Callback type with the signature of a DevExpress bar item's ItemClick handler.
 */
using System;
using DevExpress.XtraBars;

namespace PluginInterface
{
    public delegate void TOnPrintItemClick(Object sender,ItemClickEventArgs e);
}
