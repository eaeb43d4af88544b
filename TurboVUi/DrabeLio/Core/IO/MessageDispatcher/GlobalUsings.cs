// Callers name the dispatcher types as MessageDispatcher.X with only `using DrabeLio.Core.IO;`,
// which does not reach a nested namespace; this alias makes the prefix resolve.
global using MessageDispatcher = DrabeLio.Core.IO.MessageDispatcher;
