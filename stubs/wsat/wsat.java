/*
 * Stand-in for the WSAT translator that Tune's Wsat chain runs as "java wsat -a -o <out.pml> -FSA
 * <file.spec>". It reads the protocol of the .spec that Tune wrote and writes a Promela model of
 * it: the messages as mtype m_<Name>, the states, the globals state and msg (the names that
 * Tune's formula mode writes into the WSAT claim), and one process that, from the initial state,
 * takes any transition whose source is the current state and may stop in a final state.
 */
import java.io.IOException;
import java.nio.file.Files;
import java.nio.file.Paths;
import java.util.ArrayList;
import java.util.List;
import java.util.regex.Matcher;
import java.util.regex.Pattern;

public class wsat {
    public static void main(String[] args) throws IOException {
        String output = null;
        String spec = null;
        for (int i = 0; i < args.length; i++) {
            if (args[i].equals("-o") && i + 1 < args.length) {
                output = args[++i];
            } else if (args[i].equals("-FSA") && i + 1 < args.length) {
                spec = args[++i];
            }
        }
        if (output == null || spec == null) {
            System.err.println("usage: wsat -a -o <out.pml> -FSA <file.spec>");
            System.exit(2);
        }

        String text = new String(Files.readAllBytes(Paths.get(spec)));
        int protocol = text.indexOf("SProtocol");
        if (protocol < 0) {
            System.err.println(spec + ": no SProtocol section");
            System.exit(1);
        }

        List<String> messages = new ArrayList<>();
        Matcher m = Pattern.compile("(\\w+)\\{\\s*\\w+\\s*->\\s*\\w+\\s*:\\s*\\w+\\s*\\}").matcher(text.substring(0, protocol));
        while (m.find()) {
            messages.add("m_" + m.group(1));
        }
        String body = text.substring(protocol);
        List<String> states = list(body, "States");
        List<String> finals = list(body, "FinalStates");
        String initial = list(body, "InitialState").get(0);

        StringBuilder pml = new StringBuilder();
        pml.append("/* The protocol of ").append(spec).append(" */\n");
        pml.append("mtype = { ").append(String.join(", ", messages)).append(" };\n");
        pml.append("mtype = { ").append(String.join(", ", states)).append(" };\n\n");
        pml.append("mtype state = ").append(initial).append(";\n");
        pml.append("mtype msg;\n\n");
        pml.append("active proctype Protocol()\n{\n    do\n");
        m = Pattern.compile("\\w+\\{\\s*(\\w+)\\s*->\\s*(\\w+)\\s*:\\s*(\\w+)\\s*,\\s*Guard\\{[^}]*\\}\\s*\\}").matcher(body);
        while (m.find()) {
            pml.append("    :: atomic { state == ").append(m.group(1)).append(" -> msg = m_").append(m.group(3))
               .append("; state = ").append(m.group(2)).append(" }\n");
        }
        for (String state : finals) {
            pml.append("    :: state == ").append(state).append(" -> break\n");
        }
        pml.append("    od\n}\n");
        Files.write(Paths.get(output), pml.toString().getBytes());
        System.out.println("wrote " + output + ": " + states.size() + " states, " + messages.size() + " messages");
    }

    /** The comma-separated names in the first "<section>{ ... }" of the text. */
    private static List<String> list(String text, String section) {
        Matcher m = Pattern.compile("\\b" + section + "\\{([^}]*)\\}").matcher(text);
        List<String> names = new ArrayList<>();
        if (m.find()) {
            for (String name : m.group(1).split(",")) {
                if (!name.trim().isEmpty()) {
                    names.add(name.trim());
                }
            }
        }
        return names;
    }
}
