// log4net reads its configuration from the program's config file (the log4net section of App.config),
// and reloads it when the file changes.
[assembly: log4net.Config.XmlConfigurator(Watch = true)]
