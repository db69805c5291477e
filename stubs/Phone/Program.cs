// Stand-in for the phone: each line on standard input is a touch; the screen is printed after it.
var phone = new Phone.Phone();
Console.Write(phone.Do("show"));
for (string line; (line = Console.ReadLine()) != null;)
    Console.Write(phone.Do(line));
