namespace Synonor.Drademex.Standardize
{
   using System.Collections.Generic;


   /// <summary>
   /// Represents a single line of passed in information to be standardised.
   /// </summary>
   /// <remarks>
   /// This class is how you should pass in an address for standardization. You should add one instance of this class for each separate line of the input address.
   /// </remarks>
   /// <example>
   /// Here we create a number of StandardizeInputLine objects and put them into a list, along with an indication as to what could be in them. Now we have an
   /// address that does not have to be supplied as a fixed array, where if user supplied data is "1", then "line from" is Locality, etc.
   /// Also, there is now a way to influence the standardization here, by using the classifyExplicit and the inputLineClassification properties in 
   /// StandardizeTransactionInput.
   /// <code>
   ///       StandardizeInputLine line1 = new StandardizeInputLine(PropertyName, "1");
   ///       StandardizeInputLine line2 = new StandardizeInputLine(LocalityClassification, "Riverdell");
   ///       StandardizeInputLine line3 = new StandardizeInputLine(PostTownClassification, "Auckland");
   ///       StandardizeInputLine line4 = new StandardizeInputLine(PostcodeClassification, "1010");
   ///       StandardizeInputLine line5 = new StandardizeInputLine(CountryClassification, "New Zealand");
   ///       
   ///       List < StandardizeInputLine > lineList = new List< StandardizeInputLine >();
   ///       lineList.Add(line1);
   ///       lineList.Add(line2);
   ///       lineList.Add(line3);
   ///       lineList.Add(line4);
   ///       lineList.Add(line5);
   /// </code>
   /// The check to see if the supplied "values" make sense are done in the Standardize process - where configurations are checked to determine if what the User is telling DRADEMEX to do
   /// is possible in the lineup they are choosing. 
   /// </example>
   public class StandardizeInputLine
   {
      /// <summary>
      /// Constructs a new StandardizeInputLine object with default (blank) values for Name and Value.
      /// </summary>
      public StandardizeInputLine()
      {
         // Empty strings rather than null, so a default-constructed line has usable Name and
         // Value.
         Name = string.Empty;
         Value = string.Empty;
         // Hinted is the default influence unless the caller changes it.
         InfluenceType = Standardize.UserInfluenceType.Hinted;
         // Only internal code can turn explicit classification on; callers outside the assembly
         // always get false.
         IsExplicitClassification = false;
      }

      /// <summary>
      /// The Line Classification Name.
      /// </summary>
      /// <remarks>
      /// This property consists of the "abbreviated class name". Normally, as an example, PostTown would consist of the actual line classification name - PostTown. Now, as the
      /// line can be supplied as user-defined, we might have to set an abbreviated line classification/address attribute name (not a bad idea for processing lines faster,
      /// but that remains to be seen). The difference between N_PSP and LN_USP_PreShortPlaceName is that while the former is a "full name" (just like PostNominal is) the latter
      /// is an abbreviation of Pre Short Place Name. 
      /// <para>
      /// The other difference is that N_PSP is "Explicit Classification" (meaning that the User is telling the Engine to use this line name for "N" components as
      /// well as specific Wide-scope services (i.e. GAV and certification) to accomplish a successful standardization)
      /// while LN_USP_PreShortPlaceName is not explicitly "named", and is in fact "defined" - i.e. DRADEMEX is using the LN_USP_PreShortPlaceName as a classification
      /// in order to determine what the user has supplied. It is capable of using N_PSP as well -  though the transition from one to the other in specific places are not 100% yet.
      /// </para>
      /// </remarks>
      public string Name { get; set; }

      /// <summary>
      /// The Line Classification Value.
      /// </summary>
      public string Value { get; set; }

      /// <summary>
      /// <para>Set if DRADEMEX is allowed to take what the user is explicitly giving as "truth". (i.e. if type a wrong postcode is supplied, DRADEMEX will not "correct" it for you -
      /// this can be useful in terms of "checking a house number", but not in terms of Triptiche Certification since we can't say it's certified in that case - it is
      /// simply too risky for us to simply accept what the User tells us as truth and "guarantee that the address is correct". A bit like a postal worker won't deliver
      /// mail with an incomplete or as in this case wrong address - it does not matter that "we know the address it is supposed to go to" - its the same thing. Until DRADEMEX
      /// gets the means to be 100% sure on user-supplied addresses (i.e. using postcode from a user and knowing that that is the correct postcode and processing it as 
      /// correct without asking the user, changing it or assuming it for them) we will have to remain "out" of the Certified Services.</para>
      /// <para>However</para>
      /// <para>We know that some customers trust what they are giving for different reasons. Since it is out of our reach to 100% know this and adapting the configs to it
      /// as well as the processing this is a "shortcut" to give the software some options. The userexpl property is supposed to be used only for "House Number" (Premise)
      /// classification scenarios) where the User is explicitly stating that Premise has to be "VERY definitely" classified as the House Number. This means that
      /// regex configured things are not getting through and things like Letterbox (PO Box 80) are retained the way the supplied ("PO Box 80) instead of reformatted.
      /// </para>
      /// </summary>
      public bool IsExplicitClassification { get; internal set; }

      /// <summary>
      /// A type of user-defined influence.
      /// </summary>
      /// <remarks>
      /// Valid values are: Promotional, Controlling, Hinted, and None. You would set this property if you wanted to override the standard influences specified in the
      /// configuration. Note: Controlling influence will override any Chopping rules that apply to that particular line.
      /// </remarks>
      /// <example>
      /// If you want to set the influence type to Controlling for a particular line:
      /// <code>
      /// StandardizeInputLine inputLine;
      /// 
      /// // ...
      /// 
      /// inputLine.InfluenceType = UserInfluenceType.Controlling;
      /// </code>
      /// </example>
      public UserInfluenceType InfluenceType { get; set; }
   }
}
