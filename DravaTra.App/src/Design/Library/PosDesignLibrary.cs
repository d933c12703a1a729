using System.Text.Json.Nodes;
using DravaTra.App.Design.Commands;
using DravaTra.App.Design.Fit;
using DravaTra.App.Design.ListMode;
using DravaTra.App.Design.Shell;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Design.Model;
using DravaTra.Design.Session;

namespace DravaTra.App.Design.Library;
