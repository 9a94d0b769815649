/*
 * Registers a "unityapp" layout renderer that writes a Unity application value into log output.
 * The value is looked up once during initialization, wrapped in a SimpleLayout, and rendered for
 * each log event.
 */
using AiUnity.Common.Attributes;
using AiUnity.NLog.Core;
using AiUnity.NLog.Core.Config;
using AiUnity.NLog.Core.LayoutRenderers;
using AiUnity.NLog.Core.Layouts;
using System;
using System.Text;
using UnityEngine.Scripting;

namespace PeldaRia.Logging
{
	[LayoutRenderer("unityapp", false)]
	[Preserve]
	public class UnityApplicationLayoutRenderer: LayoutRenderer
	{
		private SimpleLayout simpleLayout;

		[RequiredParameter]
		[DefaultParameter]
		public string Variable { get; set; }

		protected override void InitializeLayoutRenderer()
		{
			// Ensure base init is done
			base.InitializeLayoutRenderer();

			string variableValue;
			switch (Variable)
			{
				case "persistentDataPath":
					variableValue = UnityEngine.Application.persistentDataPath;
					break;
				default:
					// Only "persistentDataPath" is recognized, so any other Variable makes
					// initialization fail.
					throw new InvalidOperationException("Unknown variable name: " + Variable);
			}

			simpleLayout = new SimpleLayout(variableValue);
		}

		protected override void Append(StringBuilder builder, LogEventInfo logEvent)
		{
			// The layout is null until initialization succeeds, so nothing is appended before
			// then.
			if(simpleLayout == null)
			{
				return;
			}

			builder.Append(simpleLayout.Render(logEvent));
		}
	}
}
