"""FTP server for the tests: python3 ftp_server.py ROOT PORTFILE USER PASSWORD.
Listens on 127.0.0.1 on a free port, which it writes to PORTFILE, and serves ROOT to one user."""
import sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

root, port_file, user, password = sys.argv[1:5]
authorizer = DummyAuthorizer()
authorizer.add_user(user, password, root, perm="elradfmwMT")
FTPHandler.authorizer = authorizer
FTPHandler.use_gmt_times = False
server = FTPServer(("127.0.0.1", 0), FTPHandler)
with open(port_file, "w") as f:
    f.write(str(server.address[1]))
server.serve_forever()
