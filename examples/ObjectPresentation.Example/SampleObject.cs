using System;
using System.Collections.Generic;

namespace ObjectPresentation
{
    /// <summary>
    /// The object the example presents: its methods take and give back the kinds of values the editors handle.
    /// </summary>
    public class SampleObject
    {
        /// <summary>
        /// A writable member, shown above the methods.
        /// </summary>
        public string Greeting { get; set; } = "Hello";

        public string Greet(string name)
        {
            return Greeting + ", " + name + "!";
        }

        public double Multiply(double value, int times)
        {
            return value * times;
        }

        public int Corners(Shape shape)
        {
            return shape == Shape.Square ? 4 : shape == Shape.Triangle ? 3 : 0;
        }

        public List<int> Sorted(List<int> numbers)
        {
            var sorted = new List<int>(numbers);
            sorted.Sort();
            return sorted;
        }

        public Person Birthday(Person person)
        {
            person.Age++;
            return person;
        }

        public bool TryHalve(int number, out int half)
        {
            half = number / 2;
            return number % 2 == 0;
        }

        public void Fail(string message)
        {
            throw new InvalidOperationException(message);
        }
    }

    /// <summary>
    /// An enum parameter.
    /// </summary>
    public enum Shape
    {
        Circle,
        Square,
        Triangle
    }

    /// <summary>
    /// An object parameter, edited by its writable properties.
    /// </summary>
    public class Person
    {
        public string Name { get; set; }

        public int Age { get; set; }
    }
}
