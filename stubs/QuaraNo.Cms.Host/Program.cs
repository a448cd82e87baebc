// Stand-in host program: starts the module as the CMS does.
QuaraNo.Cms.Host.CmsHost.Build(args).Run();
