// The start: does the host's part. It builds the container from the module's registration plus the
// host's stand-in services, starts the header clock, pushes the login screen for the vehicle
// application, then reads one command a line from standard input and runs it on the screen at the
// top of the navigation stack (see README.md for the commands).
using System.Collections;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.ConfiguracaoAplicativo;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.DependencyInversion;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Login;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
using Solribex.Presentation.View;
using Solribex.StandIn;
using Solribex.Threading;

// Setting DefaultThreadCurrentCulture matters beyond this file, because the farm screen parses and
// formats Hectares with it, so a typed "12.5" is read with a dot as the decimal separator.
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
Console.OutputEncoding = System.Text.Encoding.UTF8;
// These options are shared by argument parsing and printing: property names match
// case-insensitively, enums are read and written by name, and a reference cycle is written as null
// instead of failing.
var json = new JsonSerializerOptions
{
    PropertyNameCaseInsensitive = true,
    ReferenceHandler = ReferenceHandler.IgnoreCycles,
    Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    Converters = { new JsonStringEnumConverter() },
};
var quiet = TimeSpan.FromMilliseconds(250);

var registration = new ModeloApresentacaoAplicativosContainerRegistration();
using var services = StandInHost.Build(registration);
var ui = services.GetRequiredService<UiSynchronizationContext>();
var navigation = services.GetRequiredService<NavigationController>();
services.GetRequiredService<MessageDialog>().Shown += (title, message, level) => Console.WriteLine($"[dialog] {title} | {message}");
// The open command looks screens up by simple type name, so two registered types with the same
// Name would make ToDictionary throw at start.
var screens = registration.RegisteredTypes().ToDictionary(t => t.Name);
// Holds every model that already has printers, so a model pushed a second time does not print each
// event twice.
var bound = new HashSet<object>();
navigation.Pushing += model =>
{
    // Events whose name starts with PropertyChang are skipped, which covers both PropertyChanged
    // and PropertyChanging, so property updates do not flood the output.
    if (!bound.Add(model)) return;
    foreach (var e in model.GetType().GetEvents(BindingFlags.Public | BindingFlags.Instance).Where(e => !e.Name.StartsWith("PropertyChang")))
        e.AddEventHandler(model, EventPrinter(e));
};

services.GetRequiredService<InformacaoHeader>().StartHorario();
var login = services.GetRequiredService<ModeloApresentacaoInitialLoginAplicativo>();
// Commands are read only after login ends; ui.Run gets the push task with a 60 second limit, and
// the returned value is printed as the session.
var sessao = ui.Run(navigation.PushModelAsync(login, FabricaIdentidadeAplicativo.Veiculo), TimeSpan.FromSeconds(60));
Console.WriteLine($"[login] {Json(sessao)}");
// After the login the host shows its home screen: the settings menu of the vehicle application.
_ = navigation.PushModelAsync(services.GetRequiredService<ModeloApresentacaoSelecaoTelaConfiguracao>(), FabricaIdentidadeAplicativo.Veiculo);
ui.Pump(quiet);
Console.WriteLine($"[home] {nameof(ModeloApresentacaoSelecaoTelaConfiguracao)}");

string? line;
// Reading goes on until input ends; blank lines and lines starting with # are skipped, and quit
// stops the loop early.
while ((line = Console.ReadLine()) != null)
{
    line = line.Trim();
    if (line.Length == 0 || line.StartsWith('#')) continue;
    if (line == "quit") break;
    Console.WriteLine($"> {line}");
    try
    {
        Execute(line);
    }
    catch (Exception ex)
    {
        // Members invoked through reflection wrap their exceptions in TargetInvocationException,
        // so the inner message is printed instead, such as one thrown by a property setter.
        Console.WriteLine($"[error] {(ex is TargetInvocationException { InnerException: { } inner } ? inner.Message : ex.Message)}");
    }
    // The pump also runs after a failed command, so work the command posted is handled before the
    // next line is read.
    ui.Pump(quiet);
}

void Execute(string commandLine)
{
    // The line splits into at most three parts and the third keeps its spaces, so "set Nome
    // Fazenda Boa Vista" gives name Nome and rest "Fazenda Boa Vista".
    var parts = commandLine.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    var verb = parts[0];
    var name = parts.Length > 1 ? parts[1] : string.Empty;
    var rest = parts.Length > 2 ? parts[2] : null;
    // Only open may run with an empty stack; it gets a plain object so Parse still has a screen to
    // search, where no list property will be found.
    var top = navigation.Top ?? (verb == "open" ? new object() : throw new InvalidOperationException("no screen is open"));
    switch (verb)
    {
        case "open":
            var type = screens.TryGetValue(name, out var t) ? t : throw new InvalidOperationException($"no registered screen {name}");
            var model = (IPresentationModel)services.GetRequiredService(type);
            // The rest of the line is parsed as the screen's input type, so "open
            // ModeloApresentacaoCriacaoTrabalho 2" passes int 2; with nothing after the name an
            // int input becomes 0.
            var input = Parse(rest, InputType(type), top);
            var run = navigation.PushModelAsync(model, input);
            // The result is printed on the default scheduler once the screen pops, so it can
            // appear after the output of later commands.
            _ = run.ContinueWith(r => Console.WriteLine(r.IsFaulted ? $"[error] {name}: {r.Exception!.GetBaseException().Message}" : $"[result] {name} {Json(r.Result)}"),
                TaskScheduler.Default);
            break;
        case "show":
            Console.WriteLine($"[screen] {top.GetType().Name}");
            // Indexers are skipped because reading them needs arguments.
            foreach (var p in top.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0))
                Show(p.Name, Read(p, top));
            break;
        case "set":
            var property = top.GetType().GetProperty(name) ?? throw new InvalidOperationException($"no property {name}");
            property.SetValue(top, Parse(rest, property.PropertyType, top));
            break;
        case "run":
            var command = top.GetType().GetProperty(name)?.GetValue(top) as ICommand ?? throw new InvalidOperationException($"no command {name}");
            var parameter = Parse(rest, typeof(object), top);
            // A command with an ExecuteAsync method is run through it, so a faulted task gets its
            // error printed; other commands go through ICommand.Execute.
            var execute = command.GetType().GetMethod("ExecuteAsync");
            if (execute != null)
                ((Task)execute.Invoke(command, [parameter])!).ContinueWith(r => Console.WriteLine($"[error] {r.Exception!.GetBaseException().Message}"),
                    TaskContinuationOptions.OnlyOnFaulted);
            else command.Execute(parameter);
            break;
        case "call":
            // Arguments split on spaces, so none can contain one, and the first public method with
            // that name and argument count is taken, whatever its parameter types.
            var arguments = rest?.Split(' ', StringSplitOptions.RemoveEmptyEntries) ?? [];
            var method = top.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == arguments.Length) ?? throw new InvalidOperationException($"no method {name}");
            var values = method.GetParameters().Select((p, i) => Parse(arguments[i], p.ParameterType, top)).ToArray();
            var returned = method.Invoke(top, values);
            if (returned is Task task)
                _ = task.ContinueWith(r => Console.WriteLine(r.IsFaulted ? $"[error] {r.Exception!.GetBaseException().Message}" : $"[done] {name}"), TaskScheduler.Default);
            else if (method.ReturnType != typeof(void))
                Console.WriteLine($"[return] {Json(returned)}");
            break;
        default:
            throw new InvalidOperationException($"unknown command {verb}");
    }
}

// Walks up the base types to the generic PresentationModelBase and returns its first type
// argument, for example int for ModeloApresentacaoCriacaoTrabalho, and object when none is found.
static Type InputType(Type screen)
{
    for (var t = screen; t != null; t = t.BaseType)
        if (t.IsGenericType && t.GetGenericTypeDefinition().Name.StartsWith("PresentationModelBase"))
            return t.GetGenericArguments()[0];
    return typeof(object);
}

object? Parse(string? text, Type type, object screen)
{
    // A missing value or "null" gives the default of a non-nullable value type, such as 0 or
    // false, and null otherwise.
    if (text == null || text == "null") return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
    var target = Nullable.GetUnderlyingType(type) ?? type;
    // "Name[i]" picks item i of a list property on the current screen, so "Fazendas[0]" passes the
    // first farm; an index past the end throws.
    var item = System.Text.RegularExpressions.Regex.Match(text, @"^(\w+)\[(\d+)\]$");
    if (item.Success && screen.GetType().GetProperty(item.Groups[1].Value)?.GetValue(screen) is IEnumerable list and not string)
        return list.Cast<object?>().ElementAt(int.Parse(item.Groups[2].Value));
    if (target.IsEnum) return Enum.Parse(target, text);
    if (target == typeof(string)) return text;
    // Untyped values such as run parameters are tried in order: "true" becomes bool, "3" int,
    // "2.5f" float 2.5, "2.5" double, and anything else stays a string.
    if (target == typeof(object))
        return bool.TryParse(text, out var b) ? b : int.TryParse(text, out var i) ? i
            : text.EndsWith('f') && float.TryParse(text[..^1], CultureInfo.InvariantCulture, out var f) ? f
            : double.TryParse(text, CultureInfo.InvariantCulture, out var d) ? d : text;
    if (target.IsPrimitive || target == typeof(decimal)) return Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
    // Other types are read as JSON, so a record argument is written as an object literal.
    return JsonSerializer.Deserialize(text, target, json);
}

static object? Read(PropertyInfo p, object o)
{
    // A getter that throws shows its exception type name, so one bad property does not stop show.
    try { return p.GetValue(o); }
    catch (Exception ex) { return $"({ex.GetBaseException().GetType().Name})"; }
}

void Show(string name, object? value)
{
    if (value is ICommand) { Console.WriteLine($"  {name} = (command)"); return; }
    if (value is IEnumerable list and not string)
    {
        var items = list.Cast<object?>().ToList();
        Console.WriteLine($"  {name} = [{items.Count}]");
        // Items are numbered from 0, the same index that "Name[i]" takes as an argument.
        for (var i = 0; i < items.Count; i++) Console.WriteLine($"    [{i}] {Json(items[i])}");
        return;
    }
    Console.WriteLine($"  {name} = {Json(value)}");
}

string Json(object? value)
{
    // Strings print without quotes; a value the serializer rejects falls back to ToString.
    try { return value is string s ? s : JsonSerializer.Serialize(value, value?.GetType() ?? typeof(object), json); }
    catch { return value?.ToString() ?? "null"; }
}

// Compiles a handler of the event's own delegate type that drops parameters typed object or
// EventArgs and boxes the rest for PrintEvent; for ShowMessageEvent both are dropped and it prints
// "[event] ShowMessageEvent".
Delegate EventPrinter(EventInfo e)
{
    var invoke = e.EventHandlerType!.GetMethod("Invoke")!;
    var parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
    var arguments = Expression.NewArrayInit(typeof(object), parameters
        .Where(p => p.Type != typeof(object) && p.Type != typeof(EventArgs))
        .Select(p => Expression.Convert(p, typeof(object))));
    var print = ((Action<string, object[]>)PrintEvent).Method;
    var body = Expression.Call(print, Expression.Constant(e.Name), arguments);
    return Expression.Lambda(e.EventHandlerType, body, parameters).Compile();
}

// Each argument is formatted in the invariant culture and joined after the event name with single
// spaces.
static void PrintEvent(string name, object[] arguments)
    => Console.WriteLine($"[event] {name}{string.Concat(arguments.Select(a => " " + Convert.ToString(a, CultureInfo.InvariantCulture)))}");
