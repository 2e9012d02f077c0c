/*
 * Exposes one shared System.Text.Json output formatter built on the default UI request JSON
 * options.
 */
using System.Text.Json;
using Oblatix.CyveTor.Shared.Ui;
using Microsoft.AspNetCore.Mvc.Formatters;

namespace Oblatix.CyveTor.Server.Ui
{
    public static class UiRequestJsonOutputFormatter
    {
        public static readonly SystemTextJsonOutputFormatter Default = new(UiRequestJsonOptions.Default);
    }
}
