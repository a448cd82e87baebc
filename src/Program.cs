/*
 * Declares an empty public Program class that holds no members.
 */
using Microsoft.AspNetCore.Hosting;

public class Program
{
}
