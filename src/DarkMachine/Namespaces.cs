// Namespaces the game's files name in a using only; nothing in them is used yet.
namespace DarkMachine.Extensions
{
}

namespace DarkMachineUI
{
}
